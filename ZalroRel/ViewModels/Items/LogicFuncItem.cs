/*
 * Wraps a logic function parameter as one selectable entry. LogicConfItem holds these in its Items
 * list and sets their Value and IsEnabled. Assigning Model strips a leading menu code from the
 * model's name with MENU_REGEX and copies the value. Value writes through to the model only when
 * one is present, so items built without a model still work as plain value holders.
 */
using ZalroRel.ViewModels;
using ParLib.Items;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace ZalroRel.ViewModels.Items
{
    public class LogicFuncItem : ParItem
    {
        /// <summary>
        /// Splits a name into a leading menu code, one letter and one or more digits, and the
        /// rest. For "A12 RUN" the menu is "A12" and the name " RUN"; "NO FUNCTION" has no code.
        /// </summary>
        public static readonly string MENU_REGEX_PATTERN = "^(?<menu>[a-zA-Z]{1}\\d+)?(?<name>.*)$";
        /// <summary>
        /// Built once and shared by all instances. Because the menu group is optional, any
        /// single-line name matches, and the name group then holds the rest.
        /// </summary>
        public static readonly Regex MENU_REGEX = new Regex(MENU_REGEX_PATTERN);

        private Brush _ValueLabelForeground;
        public Brush ValueLabelForeground
        {
            get { return _ValueLabelForeground; }
            set { _ValueLabelForeground = value; NotifyPropertyChanged(nameof(ValueLabelForeground)); }
        }

        private Brush _ValueLabelBackground;
        public Brush ValueLabelBackground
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

        private Brush _ValueForeground;
        public Brush ValueForeground
        {
            get { return _ValueForeground; }
            set { _ValueForeground = value; NotifyPropertyChanged(nameof(ValueForeground)); }
        }

        private Brush _ValueBackground;
        public Brush ValueBackground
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

        private ParLib.Items.LogicFuncParItem _Model;
        public ParLib.Items.LogicFuncParItem Model
        {
            get { return _Model; }
            set
            {
                _Model = value;
                // A null model is accepted; Name and Value then keep whatever they held.
                if (value != null)
                {
                    var menuData = MENU_REGEX.Match(value.Name);
                    // A name without a menu code is kept whole.
                    Name = TrimWhitespaceAndNulls(menuData.Groups["name"].Value);
                    // _Model has already been replaced, so the Value setter writes into the new
                    // model.
                    Value = value.Value;
                }
                NotifyPropertyChanged(nameof(Model));
            }
        }

        protected override int? iValue => Value;
        protected int _Value;
        public int Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                // The null check lets Value be set on items made with the one-argument
                // constructor.
                if (Model != null) Model.Value = value;
                NotifyPropertyChanged(nameof(Value));
            }
        }

        public LogicFuncItem(string DriveVersion) : base(DriveVersion) { }

        /// <summary>
        /// Chains to the base constructor directly; this has the same effect as chaining to the
        /// one-argument constructor.
        /// </summary>
        public LogicFuncItem(string DriveVersion, LogicFuncParItem item) : base(DriveVersion)
        {
            Model = item;
        }

    }
}
