/*
 * Abstract base for the parameter view models. It holds the name, menu and submenu numbers,
 * name-label brushes, and the modified, enabled and selected state. A parameter has two names: the
 * one given (JaltadexName) and a standard name of one letter, one digit, a dash and two digits.
 * The standard name comes from Name when Name matches that pattern, or is built from
 * RegisterNumber. UseStandardName switches Name, Menu and SubMenu between the two schemes.
 * Subclasses supply iValue for change tracking and recolour the name label through SetColorPalette
 * or IsEnabled.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace ZalroRel.ViewModels.Items 
{
    public abstract class ParItem : ViewModel
    {
        /// <summary>
        /// Palette numbers passed to SetColorPalette; any other number falls back to the default
        /// palette.
        /// </summary>
        public const int PALETTE_DEFAULT = 0;   //parameter has been checked
        public const int PALETTE_ERROR = 1;     //parameter value out of range
        public const int PALETTE_DISABLED = 2;  //parameter doesnt exist in firmware or column
        public const int PALETTE_CHANGED = 3;   //parameter is changed and differs from current drive protocol
        /// <summary>
        /// Stored for subclasses. LogicItem passes it on to the positions it creates.
        /// </summary>
        protected string driveVersion;
        public ParItem(string DriveVersion)
        {
            this.driveVersion = DriveVersion;
        }

        /// <summary>
        /// -1 means no register number; the RegisterNumber setter then takes the standard name from
        /// _Name.
        /// </summary>
        private int registerNumber = -1;
        /// <summary>
        /// This constructor leaves driveVersion null. Going through the property also derives the
        /// standard name.
        /// </summary>
        public ParItem(int registerNumber)
        {
            RegisterNumber = registerNumber;
        }


        private bool useStandardName = false;
        /// <summary>
        /// Raises the Name notification because the Name getter's result depends on this flag.
        /// </summary>
        public bool UseStandardName { get => useStandardName; set { useStandardName = value; NotifyPropertyChanged(nameof(Name)); } }
        /// <summary>
        /// True when the standard name and the stored name are the same string, for example after a
        /// Name that matches the standard pattern.
        /// </summary>
        public bool isStandardMenuOnly { get => standardName == _Name; }
        protected string standardName;

        /// <summary>
        /// Falls back to _Name and caches it. After that, a later Name change updates StandardName
        /// only if the new name matches the standard pattern.
        /// </summary>
        public string StandardName { get { if (standardName == null) { standardName = _Name; } return standardName; } set { standardName = value; } }
        public string JaltadexName { get => _Name; }

        protected string _Name;
        public string Name
        {
            // In standard mode the stored name is used when no standard name exists yet.
            get { if (!useStandardName) { return _Name; } else { return standardName ?? _Name; } }
            set 
            { 
                _Name = value;
                // A new Regex is built on every assignment. A null name makes IsMatch throw
                // ArgumentNullException.
                var standardNameRegex = new Regex("^[a-zA-Z][0-9]-[0-9]{2}$");
                if (standardNameRegex.IsMatch(value))
                {
                    standardName = value;
                }
                NotifyPropertyChanged(nameof(Name));
            }
        }

        public int RegisterNumber
        {
            get => registerNumber;
            set 
            {
                registerNumber = value;
                if (registerNumber != -1)
                {

                    // Builds the name from the decimal digits, right to left. Example 2102: 2,
                    // then 0, then a dash, then 1, then 2 + 96 = 'b', giving "b1-02". Values from
                    // 1 to 26 above the last three digits give the letters 'a' to 'z'.
                    StringBuilder sb = new StringBuilder(5);
                    sb.Insert(0, (value % 10).ToString());
                    value = value / 10;

                    sb.Insert(0, (value % 10).ToString());
                    value = value / 10;

                    sb.Insert(0, '-');

                    sb.Insert(0, (value % 10).ToString());
                    value = value / 10;

                    sb.Insert(0, (char)(value + 96));
                    standardName = sb.ToString();
                }
                else
                {
                    // Clearing the register number resets the standard name to the current stored
                    // name.
                    standardName = _Name;
                }
            }
        }
        private Brush _NameLabelForeground;
        public Brush NameLabelForeground
        {
            get { return _NameLabelForeground; }
            set { _NameLabelForeground = value; NotifyPropertyChanged(nameof(NameLabelForeground)); }
        }

        private Brush _NameLabelBackground;
        public Brush NameLabelBackground
        {
            get { return _NameLabelBackground; }
            set { _NameLabelBackground = value; NotifyPropertyChanged(nameof(NameLabelBackground)); }
        }

        private System.Windows.FontWeight _NameLabelFontWeight = System.Windows.FontWeights.Bold;
        public System.Windows.FontWeight NameLabelFontWeight
        {
            get { return _NameLabelFontWeight; }
            set { _NameLabelFontWeight = value; NotifyPropertyChanged(nameof(NameLabelFontWeight)); }
        }

        /// <summary>
        /// The brushes that SetColorPalette restores for PALETTE_DEFAULT.
        /// </summary>
        protected readonly Brush _DefaultNameForeground = SystemColors.WindowTextBrush;
        protected Brush _NameForeground = SystemColors.WindowTextBrush;
        public Brush NameForeground
        {
            get { return _NameForeground; }
            set { _NameForeground = value; NotifyPropertyChanged(nameof(NameForeground)); }
        }

        protected Brush _DefaultNameBackground = SystemColors.WindowBrush;
        protected Brush _NameBackground = SystemColors.WindowBrush;
        public Brush NameBackground
        {
            get { return _NameBackground; }
            set { _NameBackground = value; NotifyPropertyChanged(nameof(NameBackground)); }
        }

        private System.Windows.FontWeight _NameFontWeight;
        public System.Windows.FontWeight NameFontWeight
        {
            get { return _NameFontWeight; }
            set { _NameFontWeight = value; NotifyPropertyChanged(nameof(NameFontWeight)); }
        }


        protected int _Submenu;
        public int StandardSubMenu
        {
            get
            {
                // When the standard name differs from the stored name, the submenu comes from the
                // standard name. Otherwise it falls back to SubMenu, which may derive it the same
                // way in standard mode.
                if (StandardName != _Name)
                {
                    return ParLib.Protocols.UploadDownload.Messages.MemoBus.IxbezaInterfaceParamIterator.getSubMenuNo(StandardName);
                }
                else return SubMenu;
            }
        }
        public int JaltadexSubMenu { get => _Submenu; }
        public int SubMenu
        {
            // In standard mode the submenu is derived from StandardName, unless the stored menu is
            // 4; in that case the stored submenu is kept.
            get { if (!useStandardName || _menu == 4) { return _Submenu; } else return ParLib.Protocols.UploadDownload.Messages.MemoBus.IxbezaInterfaceParamIterator.getSubMenuNo(StandardName); }
            set { _Submenu = value; }
        }

        protected int _menu;
        public int JaltadexMenu { get => _menu; }
        public int Menu
        {
            // Standard mode always reports menu 4, whatever menu was stored.
            get { if (!useStandardName) { return _menu; } else return 4; }
            set { _menu = value; }
        }

        protected int _FilterNumber;
        public int FilterNumber { get { return _FilterNumber; } set { _FilterNumber = value; } }

        /// <summary>
        /// The iValue recorded at the last IsModified update; it lets that setter detect that the
        /// value moved on.
        /// </summary>
        private int? currentValue = null;
        protected bool _IsModified;
        public bool IsModified
        {
            // A disabled item never reports as modified.
            get { return IsEnabled && _IsModified; }
            set
            { 
                // Updates when the flag changes or when a non-null iValue differs from the
                // recorded one. Example: the flag stays true while the value goes from 3 to 5, and
                // it still notifies. A null iValue counts as unchanged.
                if(_IsModified != value || (iValue ?? currentValue) != currentValue)
                {
                    _IsModified = value;

                    currentValue = iValue;
                    NotifyPropertyChanged(nameof(IsModified));
                }
            }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set { _IsSelected = value; NotifyPropertyChanged(nameof(IsSelected)); }
        }

        private bool _IsReadOnly;
        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set { _IsReadOnly = value; NotifyPropertyChanged(nameof(IsReadOnly)); }
        }

        private bool _IsEnabled = true;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            // Disabling applies the disabled palette; enabling restores the default one.
            set { _IsEnabled = value; NotifyPropertyChanged(nameof(IsEnabled)); SetColorPalette(value ? PALETTE_DEFAULT : PALETTE_DISABLED); }
        }

        private System.Windows.Visibility _Visibility;
        public System.Windows.Visibility Visibility { get { return _Visibility; } 
            set {
                _Visibility = value;
                NotifyPropertyChanged(nameof(Visibility));
            }
        }

        public bool IsDifferent { get; set; }

        public static string TrimWhitespaceAndNulls(string str)
        {
            // NUL characters are stripped at both ends, then whitespace. A NUL behind leading
            // spaces survives: " \0A" becomes "\0A", because Trim does not treat '\0' as
            // whitespace.
            return str.TrimStart('\0').TrimEnd('\0').Trim();
        }

        /// <summary>
        /// Null for items without a number, such as NullParItem.
        /// </summary>
        protected abstract int? iValue { get; }
        

        protected Brush ChangedFromDriveDefaultForeground = Brushes.MidnightBlue;
        /// <summary>
        /// Aqua at an alpha of 42 out of 255, a faint tint.
        /// </summary>
        protected Brush ChangedFromDriveDefaultBackground = new SolidColorBrush(Color.FromArgb(42, Colors.Aqua.R, Colors.Aqua.G, Colors.Aqua.B));
        /// <summary>
        /// Error colours come from the application settings when an item is created.
        /// </summary>
        protected Brush errorBackground = new SolidColorBrush(Properties.Settings.Default.ErrorBackground);
        protected Brush errorForeground = new SolidColorBrush(Properties.Settings.Default.ErrorForeground);

        /// <summary>
        /// A hook for subclasses; the base does nothing.
        /// </summary>
        public virtual void HandleSave() { }

        /// <summary>
        /// Changes only the name brushes. The value brushes in the subclasses are left alone.
        /// </summary>
        public virtual void SetColorPalette(int palette)
        {
            switch (palette)
            {
                case PALETTE_ERROR:
                    NameForeground = errorForeground;
                    NameBackground = errorBackground;
                    break;
                case PALETTE_DISABLED:
                    NameForeground = Brushes.DarkGray;
                    NameBackground = Brushes.LightGray;
                    break;
                case PALETTE_CHANGED:
                    NameBackground = ChangedFromDriveDefaultBackground;
                    NameForeground = ChangedFromDriveDefaultForeground;
                    break;
                case PALETTE_DEFAULT:
                default:
                    NameForeground = _DefaultNameForeground;
                    NameBackground = _DefaultNameBackground;
                    break;
            }
        }
    }
}
