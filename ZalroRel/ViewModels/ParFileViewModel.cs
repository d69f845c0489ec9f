/*
 * Presents a loaded parameter file as a menu tree beside a filtered parameter list. Setting
 * ParFile does the whole build: the factory picks a builder, the builder lays out and populates
 * the tree, and the roots are chosen. Then a MenuView and a ParItemListViewModel are created and
 * linked. Selecting any structure node refilters the list through a handler attached as each node
 * is built. Changes to the menu's search criteria are applied only after 250 ms without further
 * changes.
 */
using System;
using System.Collections.Generic;
using ParLib;
using System.ComponentModel;
using ZalroRel.ViewModels.Items;
using ZalroRel.View;
using ZalroRel.View.Builders;
using ParLib.Drives;
using System.Windows.Controls;
using System.Windows;


namespace ZalroRel.ViewModels
{
    public class ParFileViewModel : ViewModel
    {
        /// <summary>
        /// Ordered tree roots. The first entry is always the drive's main tree.
        /// </summary>
        private List<TreeNodeViewModel> Roots { get; set; }

        private DeferredAction deferredAction;

        private ParFile _ParFile;
        public ParFile ParFile
        {
            get { return _ParFile; }
            set
            {
                _ParFile = value;

                // MenuFactory.Create throws for a null file, a missing drive or an unsupported
                // drive type.
                MenuBuilder builder = MenuFactory.Create(value);
                // Must be subscribed before BuildMenuStructure, because NodeCreated fires during
                // it. Nodes missed there would not refilter the list when selected.
                builder.NodeCreated += callback_builder_NodeCreated;

                builder.BuildMenuStructure();

                builder.PopulateMenu(value.Parx);

                TreeNodeViewModel rootViewModel = builder.Root;
	        

                if (builder is M1000MenuBuilder) { 
                    TreeNodeViewModel standardModel = ((M1000MenuBuilder)builder).StandardMenu;
                    TreeNodeViewModel modifiedModel = ((M1000MenuBuilder)builder).ModifiedList;
                    // HPV1000 drives hide the standard shortcut tree unless the constructor flag
                    // allows it, and the same condition goes to ParItemListViewModel below.
                    if (ParFile.Drive is ParLib.Drives.HPV1000 && !allowHPV1000StandardMenu)
                    {
                        Roots = new List<TreeNodeViewModel>(new []{rootViewModel, modifiedModel});
                    }
                    else
                    {
                        Roots = new List<TreeNodeViewModel>(new []{rootViewModel, standardModel, modifiedModel });
                    }
                } 
                else
                {
                    Roots = new List<TreeNodeViewModel>(new []{rootViewModel});
                }

                Menu = new MenuView(Roots);
                Parameters = new ParItemListViewModel(value.Parameters, ParFile.Drive, ParFile.Drive is ParLib.Drives.HPV1000 && !allowHPV1000StandardMenu);
                Menu.ListModel = Parameters;
                Menu.PropertyChanged += FilterTextChanged;

                // Filter the params by the first selected entry in the menu
                Parameters.FilterBySelectingMenuTree(Roots, Roots[0]);
                rootViewModel.IsSelected = true;
                NotifyPropertyChanged("ParFile");
            }
        }

        private void callback_builder_NodeCreated(object sender, MenuBuildEventArgs e)
        {
            e.Node.PropertyChanged += callback_Node_PropertyChanged;
        }

        private void callback_Node_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any IsSelected change, including a node becoming unselected, refilters by that node.
            if (e.PropertyName.Equals("IsSelected"))
            {
                TreeNodeViewModel node = sender as TreeNodeViewModel;
                Parameters.FilterBySelectingMenuTree(Roots, node);
            }
        }

        private MenuView _Menu;
        public MenuView Menu
        {
            get { return _Menu; }
            private set { _Menu = value; NotifyPropertyChanged("Menu"); }
        }

        private ParItemListViewModel _Parameters;
        public ParItemListViewModel Parameters { get { return _Parameters; } set { _Parameters = value; NotifyPropertyChanged("Parameters"); } }

        private bool allowHPV1000StandardMenu { get; set; }
        private readonly TimeSpan filterDelay = TimeSpan.FromMilliseconds(250.0);

        public ParFileViewModel(bool AllowHPV1000StandardMenu)
        {
            allowHPV1000StandardMenu = AllowHPV1000StandardMenu;
        }

        private void ApplySearchCriteria()
        {
            // Update the filter with the current criteria.
            Parameters.SearchText = Menu.CurrentCriteria;
        }

        /// <summary>
        /// One DeferredAction is created lazily and reused. Each criteria change restarts its
        /// timer, so keystrokes 100 ms apart apply the search once, 250 ms after the last one.
        /// </summary>
        private void FilterTextChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("CurrentCriteria"))
            {
                if (deferredAction == null)
                {
                    deferredAction = DeferredAction.Create(() => { 
                        // Show the results.
                        ApplySearchCriteria();
                    });
                }
    
                // Defer the action so it is only applied after a brief period of inactivity.
                deferredAction.Defer(filterDelay);
            }
        }
    }
}
