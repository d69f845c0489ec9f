/*
 * Presents a logic parameter as a Yes/No choice. Assigning Model does four things: it derives the
 * name, stores the model's value as DefaultValue, fills Positions with a No entry (0) and a Yes
 * entry (-65536), and selects the entry matching the model value. Choosing a position sets Value,
 * which writes into the model and sets IsModified whenever the value differs from DefaultValue.
 * Positions is created only by the two-argument constructor, before it assigns Model; the Model
 * setter relies on that order.
 */
using System.Collections.ObjectModel;

namespace ZalroRel.ViewModels.Items
{
    public class LogicItem : ParItem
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

        private System.Windows.Media.Brush _ValueForeground = System.Windows.SystemColors.WindowTextBrush;
        public System.Windows.Media.Brush ValueForeground
        {
            get { return _ValueForeground; }
            set { _ValueForeground = value; NotifyPropertyChanged(nameof(ValueForeground)); }
        }

        private System.Windows.Media.Brush _ValueBackground = System.Windows.SystemColors.WindowBrush;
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

        protected ListItemPosition _SelectedPosition;
        /// <summary>
        /// Selecting a position copies its number into Value, so IsModified and the model follow
        /// the choice.
        /// </summary>
        public ListItemPosition SelectedPosition
        {
            get { return _SelectedPosition; }
            set
            {
                _SelectedPosition = value;
                Value = value.Value;
                NotifyPropertyChanged(nameof(SelectedPosition));
            }
        }
        /// <summary>
        /// Stays null with the one-argument constructor, and the Model setter then fails on
        /// Positions.Add.
        /// </summary>
        public ObservableCollection<ListItemPosition> Positions { get; private set; }

        private ParLib.Items.LogicParItem _Model;
        public ParLib.Items.LogicParItem Model
        {
            get { return _Model; }
            set
            {
                _Model = value;
                // Drops the last two characters of the model name before trimming, so the name
                // must be at least two characters long for Substring.
                Name = TrimWhitespaceAndNulls(value.Name.Substring(0, value.Name.Length - 2));
                // At this point DefaultValue still holds its earlier value (0 at first). When the
                // model value is 0 or -65536, the SelectedPosition assignment below sets Value
                // again after DefaultValue is stored, and IsModified is recomputed against the new
                // default.
                Value = value.Value;
                DefaultValue = Value;
                Format = value.Format;

                // The positions take this item's drive version, so they share its context.
                ListItemPosition yesItem = new ListItemPosition(driveVersion);
                ListItemPosition noItem = new ListItemPosition(driveVersion);
                yesItem.Value = -65536;
                noItem.Value = 0;
                yesItem.Name = "Yes";
                noItem.Name = "No";
                // No goes first and Yes second; the indexes used below depend on this order.
                Positions.Add(noItem);
                Positions.Add(yesItem);

                // A model value other than 0 or -65536 leaves SelectedPosition unchanged.
                if (value.Value == 0)
                {
                    SelectedPosition = Positions[0];
                }
                if(value.Value == -65536)
                {
                    SelectedPosition = Positions[1];
                }

                NotifyPropertyChanged(nameof(Model));
            }
        }
        public int DefaultValue { get; private set; }
        protected override int? iValue => Value;

        protected int _Value;
        public int Value
        {
            get { return _Value; }
            set { 
                _Value = value; 
                _Model.Value = value;
                // Example: with DefaultValue 0, choosing Yes (-65536) sets IsModified true, and
                // choosing No again sets it false.
                IsModified = (value == DefaultValue) ? false : true;
                NotifyPropertyChanged(nameof(Value));
            }
        }

        protected string _Format;
        public string Format
        {
            get { return _Format; }
            set { 
                _Format = value;
                NotifyPropertyChanged("Format");
            }
        }

        public LogicItem(string DriveVersion) : base(DriveVersion) { }

        /// <summary>
        /// Positions is created before Model is assigned, because the Model setter adds to it.
        /// </summary>
        public LogicItem(string DriveVersion, ParLib.Items.LogicParItem item) : this(DriveVersion)
        {
            Positions = new ObservableCollection<ListItemPosition>();
            Model = item;
            SubMenu = item.SubMenuNo;
            Menu = item.MenuNo;
        }
    }

}
