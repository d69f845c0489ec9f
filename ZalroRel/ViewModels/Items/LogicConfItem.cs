/*
 * Wraps a logic configuration parameter and lets the user assign it to one of the function items
 * in Items. Assigning Model copies the value and trimmed name; the Value setter writes back into
 * the model. The constructor therefore assigns Model before anything reads or writes Value.
 * Selecting an item in SelectedItem does five things: it records the first selection's name as the
 * default, flags later changes as modified, re-enables the previous item, clears this value from
 * every item in Items, and then hands the value to the new item.
 */
using System.Collections.ObjectModel;

namespace ZalroRel.ViewModels.Items
{
    public class LogicConfItem : ParItem
    {
        private System.Windows.Media.Brush _ValueLabelForeground;
        public System.Windows.Media.Brush ValueLabelForeground
        {
            get { return _ValueLabelForeground; }
            set { _ValueLabelForeground = value; NotifyPropertyChanged(nameof(ValueLabelForeground)); }
        }

        private System.Windows.Media.Brush _ValueLabelBackground;
        public System.Windows.Media.Brush ValueLabelBackground
        {
            get { return _ValueLabelBackground; }
            set { _ValueLabelBackground = value; NotifyPropertyChanged(nameof(ValueLabelBackground)); }
        }

        private System.Windows.FontWeight _ValueLabelFontWeight = System.Windows.FontWeights.Bold;
        public System.Windows.FontWeight ValueLabelFontWeight
        {
            get { return _ValueLabelFontWeight; }
            set { _ValueLabelFontWeight = value; NotifyPropertyChanged(nameof(ValueLabelFontWeight)); }
        }

        private System.Windows.Media.Brush _ValueForeground;
        public System.Windows.Media.Brush ValueForeground
        {
            get { return _ValueForeground; }
            set { _ValueForeground = value; NotifyPropertyChanged(nameof(ValueForeground)); }
        }

        private System.Windows.Media.Brush _ValueBackground;
        public System.Windows.Media.Brush ValueBackground
        {
            get { return _ValueBackground; }
            set { _ValueBackground = value; NotifyPropertyChanged(nameof(ValueBackground)); }
        }

        private System.Windows.FontWeight _ValueFontWeight;
        public System.Windows.FontWeight ValueFontWeight
        {
            get { return _ValueFontWeight; }
            set { _ValueFontWeight = value; NotifyPropertyChanged(nameof(ValueFontWeight)); }
        }

        private ParLib.Items.LogicConfParItem _Model;
        public ParLib.Items.LogicConfParItem Model
        {
            get { return _Model; }
            set
            {
                _Model = value;
                // _Model is already assigned here, so the Value setter writes the same number back
                // into the new model.
                Value = value.Value;
                Name = TrimWhitespaceAndNulls(value.Name);
                NotifyPropertyChanged(nameof(Model));
            }
        }

        /// <summary>
        /// Holds a function name, not a number: the name of the first item ever selected. Selecting
        /// that name again clears IsModified.
        /// </summary>
        public string DefaultValue { get; private set; }
        protected override int? iValue => Value;

        protected int _Value;
        public int Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                // Requires Model to be set first; the field is not null-checked, unlike in
                // LogicFuncItem.
                _Model.Value = value;
                NotifyPropertyChanged(nameof(Value));
            }
        }


        public ObservableCollection<LogicFuncItem> Items { get; set; }

        protected LogicFuncItem _SelectedItem;
        public LogicFuncItem SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                //set first selected item to default
                if(_SelectedItem == null)
                {
                    // Only the very first selection sets DefaultValue, so later selections are
                    // compared against it.
                    DefaultValue = value.Name;
                }
                
                //isModified triggered to color Logic Conf fields on selection
                //enable previously selected item value field
                if (_SelectedItem != null)
                {
                    // The IsModified getter also requires IsEnabled, so a disabled configuration
                    // item never shows as modified.
                    IsModified = true;
                    _SelectedItem.IsEnabled = true;
                }

                if (value.Name == DefaultValue)
                {
                    IsModified = false;
                }

                //remove last selected item value if it exist in another field
                if (Items != null)
                {
                    // Example: with Value 5, and items A holding 5 and B holding 0, selecting B
                    // resets A to 0; the lines below then give B the 5. At most one item in Items
                    // ends up holding this value.
                    foreach (var item in Items)
                    {
                        if (item.Value == Value)
                        {
                            item.Value = 0;
                            
                        }
                    }
                }
                
                _SelectedItem = value;
                _SelectedItem.Value = Value;
                // string.Compare with ignoreCase true returns 0 for any casing of the name, so "No
                // Function" also counts.
                if (string.Compare(value.Name, "NO FUNCTION", true) != 0)
                {
                    // The chosen function is disabled so it can't be edited. The IsEnabled setter
                    // also repaints it with the disabled palette.
                    _SelectedItem.IsEnabled = false;
                } else
                {
                    // "NO FUNCTION" stays enabled and is given 0 instead of this item's value.
                    _SelectedItem.Value = 0;
                }

                NotifyPropertyChanged(nameof(SelectedItem));
            }
        }
        public LogicConfItem(string DriveVersion) : base(DriveVersion) { }

        public LogicConfItem(string DriveVersion, ParLib.Items.LogicConfParItem item) : this(DriveVersion)
        {
            // Menu and SubMenu are stored after Model. The base-class getters may replace them
            // with standard-menu numbers when UseStandardName is on.
            Model = item;
            SubMenu = item.SubMenuNo;
            Menu = item.MenuNo;
        }
    }
}
