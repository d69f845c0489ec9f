/*
 * Filters a list of parameter view models by menu tree and search text, and records which menu
 * nodes hold matching items. Items sits in a CollectionViewSource whose filter callback picks a
 * strategy from SelectedFilter. Refresh clears the three node sets and re-runs the filter over
 * every item, which fills them again as a side effect. FilterBySelectingMenuTree and
 * FilterByDifferences set SelectedFilter for one refresh and then set it back to SearchBox. The
 * search-box path is scoped by the menu indices that the last tree selection stored, and inside
 * the standard menu the list is bound sorted by standard name.
 */
using ZalroRel.ViewModels.Items;
using ParLib.Drives;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Text.RegularExpressions;

namespace ZalroRel.ViewModels
{
    public class ParItemListViewModel : INotifyPropertyChanged
    {

        public CollectionViewSource ItemsCollection { get; set; }

        public ObservableCollection<ParItem> Items { get; set; }

        /// <summary>
        /// Built on first use and then kept; because OrderBy is deferred, each enumeration sorts
        /// the current contents of Items.
        /// </summary>
        private IOrderedEnumerable<ParItem> itemsStandardNameSorted;

        /// <summary>
        /// When true, standard-menu-only items are kept out of the modified parameters view.
        /// </summary>
        bool AllowHPV1000Menu;
        public IOrderedEnumerable<ParItem> ItemsStandardNameSorted
        {
            get
            {
                if (itemsStandardNameSorted == null)
                {
                    itemsStandardNameSorted = Items.OrderBy(item => item.StandardName);
                }
                return itemsStandardNameSorted;
            }
        }

        /// <summary>
        /// During filtering these sets collect menu numbers, menu and submenu keys from
        /// EncodeMenuInfo, and standard menu numbers for items that pass the search text. The tree
        /// can then show where matches lie, even outside the selected menu.
        /// </summary>
        public HashSet<int> VisibleMenuNodes { get; set; }

        public HashSet<int> VisibleStandardMenuNodes { get; set; }

        public HashSet<int> VisibleSubMenuNodes { get; set; }

        TreeNodeViewModel SelectedItem { get; set; }

        /// <summary>
        /// Menu and submenu of the last tree selection, where -1 means any; with both at -1 every
        /// item is accepted.
        /// </summary>
        int SelectedItemMenuIndex { get; set; }

        int SelectedItemSubMenuIndex { get; set; }

        /// <summary>
        /// The constructor sets this to true, so each change to SearchText refreshes the list at
        /// once.
        /// </summary>
        public bool AutoRefreshOnSearchTextChange { get; set; }

        public Filter SelectedFilter { get; set; }

        public string _SearchText;
        /// <summary>
        /// An empty string is stored as null, so every later check treats empty and null alike.
        /// </summary>
        public string SearchText
        {
            get => _SearchText;
            set
            {
                if (value != null && value.Length > 0)
                {
                    _SearchText = value;
                }
                else
                {
                    _SearchText = null;
                }

                if (AutoRefreshOnSearchTextChange)
                {
                    Refresh();
                }
            }
        }

        private Drive _drive;

        public Drive Drive
        {
            get => _drive;
            set
            {
                _drive = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsM1000
        {
            get
            {
                return Drive.IsIxbeza;
            }

        }

        /// <summary>
        /// SearchBox and MenuTree filter the same way. ShowAll accepts everything without recording
        /// menu nodes, and Differences shows items whose IsDifferent is true.
        /// </summary>
        public enum Filter
        {
            SearchBox,
            MenuTree,
            Differences,
            ShowAll
        }

        public ParItemListViewModel(Drive drive, bool AllowHPV1000Menu) : this(new List<ParItem>(), drive, AllowHPV1000Menu)
        {
        }

        /// <summary>
        /// Matches a letter, a digit, a hyphen and two digits, such as "b1-01". On Ixbeza drives
        /// such names are hidden outside the standard and modified views.
        /// </summary>
        Regex IsIxbezaFormat = new Regex(@"^[a-zA-Z][0-9]-[0-9]{2}$");
        public ParItemListViewModel(IEnumerable<ParItem> items, Drive drive, bool AllowHPV1000Menu)
        {
            Drive = drive;
            this.AllowHPV1000Menu = AllowHPV1000Menu;
            AutoRefreshOnSearchTextChange = true;

            VisibleMenuNodes = new HashSet<int>();
            VisibleStandardMenuNodes = new HashSet<int>();
            VisibleSubMenuNodes = new HashSet<int>();

            Items = new ObservableCollection<ParItem>(items);

            ItemsCollection = new CollectionViewSource()
            {
                Source = Items
            };

            ItemsCollection.Filter += ItemsCollection_Filter;

            NotifyPropertyChanged("isM1000");
        }

        /// <summary>
        /// Tracks which source is bound, so Source is swapped only when entering or leaving the
        /// standard menu.
        /// </summary>
        bool WasPreviouslyInIxbezaMenu;

        /// <summary>
        /// The node sets are cleared before View.Refresh because the filter callback only ever adds
        /// to them.
        /// </summary>
        public void Refresh()
        {
            VisibleMenuNodes.Clear();
            VisibleSubMenuNodes.Clear();
            VisibleStandardMenuNodes.Clear();
            if (IsInIxbezaMenu())
            {
                if (!WasPreviouslyInIxbezaMenu)
                {
                    ItemsCollection.Source = ItemsStandardNameSorted;
                    WasPreviouslyInIxbezaMenu = true;
                }
            }
            else
            {
                if (WasPreviouslyInIxbezaMenu)
                {
                    ItemsCollection.Source = Items;
                    WasPreviouslyInIxbezaMenu = false;
                }
            }

            // Re-runs ItemsCollection_Filter over every item.
            ItemsCollection.View.Refresh();
        }

        private void ItemsCollection_Filter(object sender, FilterEventArgs e)
        {
            switch (SelectedFilter)
            {
                case Filter.Differences:
                    FilterByDifferences(sender, e);
                    break;
                case Filter.ShowAll:
                    e.Accepted = true;
                    break;
                case Filter.SearchBox:
                    FilterByMenuTree(sender, e);
                    break;
                default:
                    FilterByMenuTree(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Also refreshes, through the SearchText setter, while AutoRefreshOnSearchTextChange is
        /// true.
        /// </summary>
        public void ClearFilter()
        {
            SearchText = null;
        }

        public void ShowAll()
        {
            // Unlike the other filter methods, this leaves SelectedFilter at ShowAll, so later
            // refreshes keep showing everything.
            SelectedFilter = ParItemListViewModel.Filter.ShowAll;
            Refresh();
        }
        /// <summary>
        /// Accepts an item only when it passes the search text and inCurrentMenu is true. It
        /// records visible menu nodes for any item that passes, so matches in other menus still
        /// mark their tree nodes. A non-ParItem leaves Accepted unchanged.
        /// </summary>
        private void FilterBySearchBox(object sender, FilterEventArgs e, bool inCurrentMenu)
        {
            var par = e.Item as ParItem;
            bool accept = false;
            if (par == null)
            {
                return;
            }

            // The search is a case-insensitive, invariant-culture substring test on Name, and a
            // null SearchText matches everything.
            if (string.IsNullOrEmpty(SearchText) ||
                CultureInfo.InvariantCulture.CompareInfo.IndexOf(par.Name, SearchText, CompareOptions.IgnoreCase) >= 0)
            {
                accept = true;
            }

            if (accept)
            {
                if (IsM1000 && par.isStandardMenuOnly)
                {
                    VisibleStandardMenuNodes.Add(par.SubMenu);
                }
                else
                {
                    VisibleMenuNodes.Add(par.Menu);
                    var submenu = EncodeMenuInfo(par.Menu, par.SubMenu);
                    VisibleSubMenuNodes.Add(submenu);
                    // With no search text, an M1000-style item whose standard name starts with "P"
                    // also marks standard menu node 10.
                    if (IsM1000 && string.IsNullOrEmpty(SearchText) && par.StandardName[0] == 'P')
                    {
                        VisibleStandardMenuNodes.Add(10);
                    }
                }
            }

            // On M1000-style drives an item can also appear under its Jaltadex menu position and
            // under its standard submenu, each tested against its own name.
            if (IsM1000)
            {
                if (!par.isStandardMenuOnly)
                {
                    if (string.IsNullOrEmpty(SearchText) ||
                        CultureInfo.InvariantCulture.CompareInfo.IndexOf(par.JaltadexName, SearchText, CompareOptions.IgnoreCase) >= 0)
                    {
                        if (par.isStandardMenuOnly)
                        {
                            VisibleStandardMenuNodes.Add(par.SubMenu);
                        }
                        else
                        {
                            VisibleMenuNodes.Add(par.JaltadexMenu);
                            var submenu = EncodeMenuInfo(par.JaltadexMenu, par.JaltadexSubMenu);
                            VisibleSubMenuNodes.Add(submenu);
                        }

                    }
                }

                if (string.IsNullOrEmpty(SearchText) ||
                CultureInfo.InvariantCulture.CompareInfo.IndexOf(par.StandardName, SearchText, CompareOptions.IgnoreCase) >= 0)
                {
                    VisibleStandardMenuNodes.Add(par.StandardSubMenu);
                }

            }

            if (accept && inCurrentMenu)
            {
                e.Accepted = true;
                return;
            }
            else
            {
                e.Accepted = false;
                return;
            }
        }

        /// <summary>
        /// Packs the low 8 bits of menu into bits 16 to 23 and the low 8 bits of submenu into bits
        /// 0 to 7. Example: menu 2 and submenu 5 give 0x20005, which is 131077. Values above 255
        /// wrap, and -1 becomes 255.
        /// </summary>
        public static int EncodeMenuInfo(int menu, int submenu)
        {
            return ((menu & 0xFF) << 16) | (submenu & 0xFF);
        }

        /// <summary>
        /// Walks up from the selected node to its root and tests whether that root is named
        /// "Standard Menu"; with no selection it returns false.
        /// </summary>
        private bool IsInIxbezaMenu()
        {
            if (SelectedItem != null)
            {
                var root = SelectedItem;
                while (root.Parent != null)
                {
                    root = root.Parent;
                }

                if (root.Name == "Standard Menu")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same walk as IsInIxbezaMenu, testing for the "Modified Parameters" root.
        /// </summary>
        private bool IsInModifiedMenu()
        {
            if (SelectedItem != null)
            {
                var root = SelectedItem;
                while (root.Parent != null)
                {
                    root = root.Parent;
                }

                if (root.Name == "Modified Parameters")
                {
                    return true;
                }
            }

            return false;
        }

        private void FilterByMenuTree(object sender, FilterEventArgs e)
        {
            ParItem par = e.Item as ParItem;
            // On Ixbeza drives, filtering also sets each item's UseStandardName to match the
            // current view, so items can change how they display on every refresh.
            if (Drive.IsIxbeza)
            {
                if (IsInIxbezaMenu())
                {
                    // Standard menu items then fall through to the index checks below, which use
                    // the indices stored by FilterBySelectingMenuTree.
                    par.UseStandardName = true;
                }
                else if (IsInModifiedMenu())
                {
                    par.UseStandardName = false;
                    // In the modified view, menu 3 items, and standard-only items when HPV1000
                    // menus are allowed, are never listed. Other items are listed when they differ
                    // from their default. Items that are neither numeric nor list items are not
                    // listed.
                    if (par.JaltadexMenu == 3 || (AllowHPV1000Menu && par.isStandardMenuOnly))
                    {
                        FilterBySearchBox(sender, e, false);
                    }
                    else
                    {
                        if (par is NumericItem)
                        {
                            var n = par as NumericItem;
                            // Example: a numeric item with Value 10 and DefaultValue 0 is listed,
                            // while one at its default is not.
                            FilterBySearchBox(sender, e, n.Value != n.DefaultValue);
                            return;
                        }
                        else if (par is ListItem)
                        {
                            var l = par as ListItem;
                            FilterBySearchBox(sender, e, l.Value != l.DefaultValue);
                            return;
                        }
                        else
                        {
                            FilterBySearchBox(sender, e, false);
                        }
                    }
                    return;
                }
                else
                {
                    par.UseStandardName = false;
                    // Other views hide names in the "b1-01" form but still record their menu
                    // nodes.
                    if (IsIxbezaFormat.IsMatch(par.Name))
                    {
                        FilterBySearchBox(sender, e, false);
                        return;
                    }
                }
            }

            // Index matching accepts the exact menu and submenu, a whole menu when the submenu is
            // -1, or everything when both are -1.
            if (par.Menu == SelectedItemMenuIndex && par.SubMenu == SelectedItemSubMenuIndex)
            {
                FilterBySearchBox(sender, e, true);
            }
            else if (par.Menu == SelectedItemMenuIndex && SelectedItemSubMenuIndex == -1)
            {
                FilterBySearchBox(sender, e, true);
            }
            else if (SelectedItemMenuIndex == -1 && SelectedItemSubMenuIndex == -1)
            {
                FilterBySearchBox(sender, e, true);
            }
            else
            {
                FilterBySearchBox(sender, e, false);
            }
        }

        /// <summary>
        /// Stores the chosen node and its menu indices, then refreshes once with the MenuTree
        /// filter. Selecting root[0] leaves both indices at -1, which shows all items.
        /// </summary>
        public void FilterBySelectingMenuTree(List<TreeNodeViewModel> root, TreeNodeViewModel node)
        {
            SelectedItem = node;
            SelectedItemMenuIndex = -1;
            SelectedItemSubMenuIndex = -1;

            if (node != root[0])
            {
                // For a node directly under a top-level node, the standard menu maps it to menu 4
                // with its own index as submenu. Elsewhere the menu is its index plus one, so a
                // GetIndex of 2 gives menu 3 and the submenu stays -1.
                if (node.Parent != null && node.Parent.Parent == null)
                {
                    if (IsInIxbezaMenu())
                    {
                        SelectedItemMenuIndex = 4;
                        SelectedItemSubMenuIndex = node.GetIndex();
                    }
                    else
                    {
                        SelectedItemMenuIndex = node.GetIndex() + 1;
                    }
                }
                else
                {
                    // A third-level node is found by scanning each top-level node's children. Its
                    // submenu is the node's index and its menu is its parent's index plus one.
                    // Deeper nodes match nothing here and keep -1, -1.
                    foreach (var mainNode in root)
                    {
                        foreach (var subNode in mainNode.Children)
                        {
                            if (subNode.Children.Contains(node))
                            {
                                SelectedItemSubMenuIndex = node.GetIndex();
                                SelectedItemMenuIndex = node.Parent.GetIndex();
                                SelectedItemMenuIndex++;
                            }
                        }
                    }
                }
            }

            // The filter is set back to SearchBox so later refreshes, such as those from search
            // text changes, keep using the stored menu selection.
            SelectedFilter = Filter.MenuTree;
            Refresh();
            SelectedFilter = Filter.SearchBox;
        }

        /// <summary>
        /// Filters the items that are different from the one in memory
        /// </summary>
        private void FilterByDifferences(object sender, FilterEventArgs e)
        {
            var par = e.Item as ParItem;
            if (par == null)
            {
                return;
            }

            // Only the regular menu sets are filled here, never the standard menu set.
            e.Accepted = par.IsDifferent;

            if (e.Accepted)
            {
                VisibleMenuNodes.Add(par.Menu);
                var subMenu = EncodeMenuInfo(par.Menu, par.SubMenu);
                VisibleSubMenuNodes.Add(subMenu);
            }
        }

        /// <summary>
        /// Applies the differences filter for a single refresh; the next refresh, such as one from
        /// a search text change, filters by menu tree again.
        /// </summary>
        public void FilterByDifferences()
        {
            SelectedFilter = Filter.Differences;
            Refresh();
            SelectedFilter = Filter.SearchBox;
        }

        private void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
