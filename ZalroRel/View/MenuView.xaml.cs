/*
 * Shows the menu trees as a filterable view bound to itself. Setting CurrentCriteria schedules
 * ApplyFilter through a DeferredAction with a 250 ms delay. When ApplyFilter runs, it greys every
 * child and grandchild of each root, then turns black the nodes whose indices appear in
 * ListModel's visible sets, using either the two-level standard layout or the three-level advanced
 * one. StoreInPreviousCommand saves the current text into the PreviousCriteria history. ListModel
 * has to be assigned before filtering does anything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ZalroRel.Interaction;
using ZalroRel.ViewModels;

namespace ZalroRel.View {
    /// <summary>
    /// Interaction logic for MenuView.xaml
    /// </summary>
    public partial class MenuView : INotifyPropertyChanged {

        private readonly ICommand storeInPreviousCommand;

        private readonly TimeSpan filterDelay = TimeSpan.FromMilliseconds(250);
        private readonly ObservableCollection<TreeNodeViewModel> roots = new ObservableCollection<TreeNodeViewModel>();
        private DeferredAction deferredAction;

        public ParItemListViewModel ListModel { get; set; }

        public ICommand StoreInPreviousCommand {
            get { return storeInPreviousCommand; }
        }

        public IEnumerable<TreeNodeViewModel> Roots {
            get { return roots; }
        }

        private readonly ObservableCollection<String> previousCriteria = new ObservableCollection<String>();

        public IEnumerable<string> PreviousCriteria {
            get { return previousCriteria; }
        }

        private string selectedCriteria = String.Empty;

        public String SelectedCriteria {
            get { return selectedCriteria; }
            set {
                // Assigning the same text returns early, so no change notification is raised.
                if (value == selectedCriteria) {
                    return;
                } else {
                    selectedCriteria = value;
                }

                NotifyPropertyChanged("SelectedCriteria");
            }
        }

        private String currentCriteria = String.Empty;

        public String CurrentCriteria {
            get { return currentCriteria; }
            set {
                if (value == currentCriteria) {
                    return;
                } else {
                    currentCriteria = value;
                }
                // The action is built once and reused; its lambda reads CurrentCriteria when it
                // runs, so it filters with the latest text rather than the value at creation.
                if (deferredAction == null) {
                    deferredAction = DeferredAction.Create(() => ApplyFilter(roots, CurrentCriteria));
                }
                // Each change calls Defer again with the 250 ms delay before notifying bindings.
                deferredAction.Defer(filterDelay);

                NotifyPropertyChanged("CurrentCriteria");
            }
        }

        public MenuView(IEnumerable<TreeNodeViewModel> roots) {
            InitializeComponent();
            // Binding the view to itself lets the XAML reach Roots, PreviousCriteria and the
            // criteria properties directly.
            DataContext = this;

            storeInPreviousCommand = new GenericCommand(StoreInPrevious);

            // Nodes are copied into this view's own collection, so later changes to the passed
            // sequence do not show here.
            foreach (TreeNodeViewModel node in roots) {
                this.roots.Add(node);
            }
        }

        private void StoreInPrevious(object dummy) {

            // Empty text is not stored, and text already in the history is not added twice; either
            // way a non-empty value becomes the selected entry.
            if (string.IsNullOrEmpty(CurrentCriteria)) {
                return;
            }
            if (!previousCriteria.Contains(CurrentCriteria)) {
                previousCriteria.Add(CurrentCriteria);
            }
            SelectedCriteria = CurrentCriteria;
        }

        private void ApplyFilter(IEnumerable<TreeNodeViewModel> nodes, string criteria) {

            // Without a ListModel there are no visible sets to compare against, so colours are
            // left unchanged.
            if (ListModel == null) {
                return;
            }
            // Only children and grandchildren are reset to grey; root nodes keep whatever colour
            // SetColorRecursive gave them on an earlier run.
            foreach (TreeNodeViewModel rootNode in nodes) {
                foreach (TreeNodeViewModel child in rootNode.Children) {
                    child.Foreground = Brushes.LightGray;
                    foreach (TreeNodeViewModel grandchild in child.Children) {
                        grandchild.Foreground = Brushes.LightGray;
                    }
                }
                ApplyFilterToRootNode(rootNode);
            }
        }

        private void ApplyFilterToRootNode(TreeNodeViewModel rootNode) {

            if (rootNode.IsStandardMenu) {

                // The standard menu only has two levels - the root node and the children
                // - the children are order dependent and should match the index of their
                // visible counterparts

                foreach (TreeNodeViewModel child in rootNode.Children) {

                    // Standard-menu children are compared by their raw index, unlike the advanced
                    // menu below.
                    int childIndex = child.GetIndex();

                    if (ListModel.VisibleStandardMenuNodes.Contains(childIndex)) {
                        child.Foreground = Brushes.Black;
                    }
                }

            } else {

                // The advanced menu has three levels - the root node, the children, and the grandchildren
                // - the children are order dependent and should match the index of their
                // visible counterparts
                // - the grandchildren are only referred to by their index so they do not need to
                // be ordered

                foreach (TreeNodeViewModel child in rootNode.Children) {

                    // Advanced-menu children are shifted by one before lookup: a child at index 0
                    // is checked as 1 in VisibleMenuNodes, and the same shifted value is passed to
                    // EncodeMenuInfo.
                    int childIndex = child.GetIndex() + 1;

                    if (ListModel.VisibleMenuNodes.Contains(childIndex)) {
                        child.Foreground = Brushes.Black;
                    }

                    foreach (TreeNodeViewModel grandchild in child.Children) {

                        int grandchildIndex = grandchild.GetIndex();

                        // The lookup key combines the shifted child index with the unshifted
                        // grandchild index, e.g. EncodeMenuInfo(1, 2) for the third grandchild of
                        // the first child.
                        int encodedMenuInfo = ParItemListViewModel.EncodeMenuInfo(childIndex, grandchildIndex);

                        if (ListModel.VisibleSubMenuNodes.Contains(encodedMenuInfo)) {
                            SetColorRecursive(grandchild, Brushes.Black);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Colours the node and then every ancestor through Parent up to the root, so a visible
        /// grandchild also turns its child and root node black.
        /// </summary>
        private void SetColorRecursive(TreeNodeViewModel node, Brush color) {
            node.Foreground = color;
            if (node.Parent != null) {
                SetColorRecursive(node.Parent, color);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
