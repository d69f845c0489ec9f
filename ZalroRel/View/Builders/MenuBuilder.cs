/*
 * Abstract base that turns a parsed parameter file into a tree of view-model nodes. A subclass's
 * BuildMenuStructure lays out fixed menu nodes under Root through Build, which raises NodeCreated
 * for each one. PopulateMenu then wraps each supported parameter in an item view model and passes
 * it to PlaceInTree, which files it by menu and sub-menu number. Drive must be set before
 * PopulateMenu, because every item constructor reads Drive.Version.
 */
using System;
using ParLib;
using ParLib.Drives;
using ParLib.Items;
using System.Collections.ObjectModel;
using ZalroRel.ViewModels;
using ZalroRel.ViewModels.Items;
using ParItem = ParLib.Items.ParItem;
using System.Linq;

namespace ZalroRel.View.Builders
{
    /// <summary>
    /// Carries the node that Build has just created.
    /// </summary>
    public class MenuBuildEventArgs
    {
        public TreeNodeViewModel Node { get; set; }
    }

    public abstract class MenuBuilder
    {
        public delegate void NodeBuiltEventHandler(object sender, MenuBuildEventArgs e);
        /// <summary>
        /// Raised once per Build call, so only for structure nodes. The parameter nodes made in
        /// PopulateMenu use the constructor directly and raise nothing.
        /// </summary>
        public event NodeBuiltEventHandler NodeCreated;

        private Drive _Drive;
        protected MenuBuilder()
        {

        }

        protected abstract string GetRootNodeName(Drive drive);

        public abstract void BuildMenuStructure();

        public Drive Drive
        {
            get
            {
                return _Drive;
            }
            // Before BuildMenuStructure, Root is null, so only the field is stored and the name is
            // computed when the structure is built.
            set
            {
                _Drive = value;
                //Update root
                if (Root != null)
                {
                    Root.Name = GetRootNodeName(value);
                }
            }
        }

        public TreeNodeViewModel Root { get; protected set; }

        /// <summary>
        /// Returns without changes for a null file or item list. It takes two passes: the first
        /// gathers every LogicFuncParItem into one collection, so the second can give each logic
        /// configuration item the full choice list whatever the item order.
        /// </summary>
        public virtual void PopulateMenu(ParxFile parx)
        {
            if (parx == null || parx.Items == null)
                return;

            // Looked up once and passed to every numeric item.
            UnitSelection us = ParUtilities.FindUnitSelect(parx, UnitSelection.NONE);

            //Add func list
            var LogicList = new ObservableCollection<LogicFuncItem>();
            foreach (ParItem item in parx.Items)
            {
                if (item is LogicFuncParItem) //Add all to list
                {
                    var itm = item as LogicFuncParItem;
                    LogicList.Add(new LogicFuncItem(Drive.Version, itm));
                }
            }

            foreach (ParItem item in parx.Items)
            {
                TreeNodeViewModel viewModel;
                // The type checks run in order and the first match wins. Items matching none of
                // them are skipped.
                if (item is NumericParItem)
                {
                    NumericItem numericItem;
                    var m1000ParItem = item as M1000NumericParItem;
                    if (m1000ParItem != null)
                    {
                        // Passing the value typed as M1000NumericParItem lets overload resolution
                        // bind the most specific NumericItem constructor available for it.
                        numericItem = new NumericItem(Drive.Version, m1000ParItem, us, true, null);
                    }
                    else
                    {
                        numericItem = new NumericItem(Drive.Version, item as NumericParItem, us, true, null);
                    }

                    viewModel = new TreeNodeViewModel(numericItem, numericItem.Name);
                }
                else if (item is ListParItem)
                {
                    ListItem listItem = new ListItem(Drive.Version, item as ListParItem, true);
                    viewModel = new TreeNodeViewModel(listItem, listItem.Name);
                }
                else if (item is LogicParItem)
                {
                    LogicItem logicItem = new LogicItem(Drive.Version, item as LogicParItem);
                    viewModel = new TreeNodeViewModel(logicItem, logicItem.Name);
                }
                else if (item is LogicConfParItem)
                {
                    // Every configuration item receives the same collection instance. Its
                    // SelectedItem becomes the first function whose Value equals its own, and it
                    // stays unset when none match.
                    LogicConfItem logicItem = new LogicConfItem(Drive.Version, item as LogicConfParItem);

                    //Give the logic item its list
                   
                    logicItem.Items = LogicList;
                    //Set the value on the view
                    foreach (LogicFuncItem funItem in LogicList)
                    {
                        if (funItem.Value == logicItem.Value)
                        {
                            logicItem.SelectedItem = funItem;
                            break;
                        }
                    }
                    viewModel = new TreeNodeViewModel(logicItem, logicItem.Name);
                }
                else
                {
                    continue;
                }

                PlaceInTree(viewModel, item);
            }
        }

        /// <summary>
        /// False by default, in which case PopulateMenu builds item nodes but PlaceInTree adds none
        /// of them.
        /// </summary>
        public bool AllowParameterInMenu { get; set; }

        /// <summary>
        /// MenuNo is one-based against Root's children, and SubMenuNo is zero-based within that
        /// menu. For example, MenuNo 1 with SubMenuNo 2 goes to Root child 0, then that node's
        /// child 2. Items under a node named "U0 Utility" are added straight to it, whatever their
        /// SubMenuNo. Indexes at or past the child count drop the item.
        /// </summary>
        protected virtual void PlaceInTree(TreeNodeViewModel viewItem, ParItem item)
        {
            if (AllowParameterInMenu == false)
                return;

            //Figure out where the menu goes
            if (item.MenuNo - 1 < Root.Children.Count())
            {
                TreeNodeViewModel menu = Root.ChildAt(item.MenuNo - 1);
                if (menu.Name == "U0 Utility")
                {
                    menu.AddChild(viewItem);
                }
                else
                {
                    if (item.SubMenuNo < menu.Children.Count())
                    {
                        TreeNodeViewModel subMenu = menu.ChildAt(item.SubMenuNo);
                        subMenu.AddChild(viewItem);
                    }
                }
            }

        }

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        protected void OnNodeCreated(TreeNodeViewModel node)
        {
            if (NodeCreated != null)
            {
                var e = new MenuBuildEventArgs();
                e.Node = node;
                NodeCreated(this, e);
            }
        }

        protected TreeNodeViewModel Build(string name, string submenu)
        {
            var node = new TreeNodeViewModel(name);
            OnNodeCreated(node);
            return node;
        }
    }
}
