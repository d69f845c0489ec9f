/*
 * Wraps a numeric parameter from a parameter file as an editable view model. The Model setter
 * reads digit counts, unit text, limits and the stored value for the chosen unit system,
 * converting raw numbers with a power-of-ten scale factor, so UnitSystem must be set before Model,
 * as the constructor does. The Value setter validates the typed text, writes the reverse-scaled
 * number back into the model, pads decimals, and updates IsModified against the value captured at
 * load or at the last save. Validate and SetColorPalette then recolor every column for the error,
 * changed-from-default or default state.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ZalroRel;
using ParLib.Items;
using ZalroRel.Utils;

namespace ZalroRel.ViewModels.Items
{
    /// <summary>
    /// Represents a view model for a NumericParItem.
    /// </summary>
    public class NumericItem : ParItem
    {


        #region DisplayProperties
        /// <summary>
        /// Label brushes start unset and are never touched by SetColorPalette, so they keep
        /// whatever is assigned from outside. Every display setter raises NotifyPropertyChanged
        /// with a literal name that must match the property name exactly for bindings to refresh.
        /// </summary>
        private Brush _ValueLabelForeground;
        private Brush _ValueLabelBackground;
        public Brush ValueLabelForeground
        {
            get { return _ValueLabelForeground; }
            set
            {
                _ValueLabelForeground = value;
                NotifyPropertyChanged("ValueLabelForeground");
            }
        }
        public Brush ValueLabelBackground
        {
            get { return _ValueLabelBackground; }
            set
            {
                _ValueLabelBackground = value;
                NotifyPropertyChanged("ValueLabelBackground");
            }
        }

        /// <summary>
        /// Label weights start bold; the value, minimum, maximum and unit-string weights keep the
        /// FontWeight default, and SetColorPalette changes none of them.
        /// </summary>
        private FontWeight _ValueLabelFontWeight = FontWeights.Bold;
        public FontWeight ValueLabelFontWeight
        {
            get { return _ValueLabelFontWeight; }
            set
            {
                _ValueLabelFontWeight = value;
                NotifyPropertyChanged("ValueLabelFontWeight");
            }
        }

        /// <summary>
        /// ValueForeground and ValueBackground use backing fields declared further down, which
        /// start as the system brushes.
        /// </summary>
        private FontWeight _ValueFontWeight;
        public Brush ValueForeground
        {
            get { return _ValueForeground; }
            set
            {
                _ValueForeground = value;
                NotifyPropertyChanged("ValueForeground");
            }
        }
        public Brush ValueBackground
        {
            get { return _ValueBackground; }
            set
            {
                _ValueBackground = value;
                NotifyPropertyChanged("ValueBackground");
            }
        }
        public FontWeight ValueFontWeight
        {
            get { return _ValueFontWeight; }
            set
            {
                _ValueFontWeight = value;
                NotifyPropertyChanged("ValueFontWeight");
            }
        }


        /// <summary>
        /// MaxDigits counts one extra character for the decimal point. Its setter raises no change
        /// notification, unlike the display properties, so a later change does not reach existing
        /// bindings.
        /// </summary>
        private int _MaxDigits { get; set; }
        public int MaxDigits
        {
            get { return _MaxDigits; }
            set
            {
                _MaxDigits = value;
            }
        }

        /// <summary>
        /// These are filled only by the Model setter. FractionalDigits drives ScaleFactor, padding
        /// and the F-format strings; IntegralDigits bounds the whole-number part in ValidateFormat.
        /// </summary>
        protected int FractionalDigits { get; set; }
        protected int IntegralDigits { get; set; }
        protected int ScaleFactor { get; set; }

        /// <summary>
        /// ValueInFile can be written only once through its setter. The Model setter and HandleSave
        /// assign the field directly to move the baseline.
        /// </summary>
        private bool valueInFileSet = false;
        private string valueInFile;

        public string ValueInFile
        {
            get
            {
                // Until a baseline is captured, the current Value is returned, so comparing
                // against it reports no change.
                if (valueInFile == null)
                {
                    return Value;
                }
                return valueInFile;
            }
            set
            {
                // Once the first assignment has been taken, later ones are ignored, even if the
                // first was null.
                if (!valueInFileSet)
                {
                    valueInFile = value;
                    valueInFileSet = true;
                }
            }
        }

        /// <summary>
        /// The default brushes are what SetColorPalette restores; the working value brushes start
        /// equal to them.
        /// </summary>
        private Brush _DefaultValueForeground = SystemColors.WindowTextBrush;
        private Brush _ValueForeground = SystemColors.WindowTextBrush;

        private Brush _DefaultValueBackground = SystemColors.WindowBrush;
        private Brush _ValueBackground = SystemColors.WindowBrush;



        private Brush _MinimumLabelForeground;
        private Brush _MinimumLabelBackground;
        public Brush MinimumLabelForeground
        {
            get { return _MinimumLabelForeground; }
            set
            {
                _MinimumLabelForeground = value;
                NotifyPropertyChanged("MinimumLabelForeground");
            }
        }
        public Brush MinimumLabelBackground
        {
            get { return _MinimumLabelBackground; }
            set
            {
                _MinimumLabelBackground = value;
                NotifyPropertyChanged("MinimumLabelBackground");
            }
        }

        private FontWeight _MinimumLabelFontWeight = FontWeights.Bold;
        public FontWeight MinimumLabelFontWeight
        {
            get { return _MinimumLabelFontWeight; }
            set
            {
                _MinimumLabelFontWeight = value;
                NotifyPropertyChanged("MinimumLabelFontWeight");
            }
        }

        private Brush _DefaultMinimumForeground = SystemColors.WindowTextBrush;
        private Brush _MinimumForeground = SystemColors.WindowTextBrush;
        public Brush MinimumForeground
        {
            get { return _MinimumForeground; }
            set
            {
                // A null brush falls back to the default, unlike the maximum and unit-string
                // setters, which store null as given.
                _MinimumForeground = value ?? _DefaultMinimumForeground;
                NotifyPropertyChanged("MinimumForeground");
            }
        }

        private Brush _DefaultMinimumBackground = SystemColors.WindowBrush;
        private Brush _MinimumBackground = SystemColors.WindowBrush;
        public Brush MinimumBackground
        {
            get { return _MinimumBackground; }
            set
            {
                _MinimumBackground = value ?? _DefaultMinimumBackground;
                NotifyPropertyChanged("MinimumBackground");
            }
        }
        private FontWeight _MinimumFontWeight;
        public FontWeight MinimumFontWeight
        {
            get { return _MinimumFontWeight; }
            set
            {
                _MinimumFontWeight = value;
                NotifyPropertyChanged("MinimumFontWeight");
            }
        }

        /// <summary>
        /// These brushes color the default-value column. Their setters map null to the system
        /// brushes, and the default palette relies on this by passing null.
        /// </summary>
        private Brush defaultForeground = SystemColors.WindowTextBrush;
        private Brush defaultBackground = SystemColors.WindowBrush;

        public Brush DefaultForeground
        {
            get
            {
                return defaultForeground;
            }
            set
            {
                defaultForeground = value ?? SystemColors.WindowTextBrush;
                NotifyPropertyChanged("DefaultForeground");
            }
        }
        public Brush DefaultBackground
        {
            get
            {
                return defaultBackground;
            }
            set
            {
                defaultBackground = value ?? SystemColors.WindowBrush;
                NotifyPropertyChanged("DefaultBackground");
            }
        }

        private Brush _MaximumLabelForeground;
        private Brush _MaximumLabelBackground;
        public Brush MaximumLabelForeground
        {
            get { return _MaximumLabelForeground; }
            set
            {
                _MaximumLabelForeground = value;
                NotifyPropertyChanged("MaximumLabelForeground");
            }
        }
        public Brush MaximumLabelBackground
        {
            get { return _MaximumLabelBackground; }
            set
            {
                _MaximumLabelBackground = value;
                NotifyPropertyChanged("MaximumLabelBackground");
            }
        }

        private FontWeight _MaximumLabelFontWeight = FontWeights.Bold;
        public FontWeight MaximumLabelFontWeight
        {
            get { return _MaximumLabelFontWeight; }
            set
            {
                _MaximumLabelFontWeight = value;
                NotifyPropertyChanged("MaximumLabelFontWeight");
            }
        }

        private Brush _DefaultMaximumForeground = SystemColors.WindowTextBrush;
        private Brush _MaximumForeground = SystemColors.WindowTextBrush;
        public Brush MaximumForeground
        {
            get { return _MaximumForeground; }
            set
            {
                _MaximumForeground = value;
                NotifyPropertyChanged("MaximumForeground");
            }
        }

        private Brush _DefaultMaximumBackground = SystemColors.WindowBrush;
        private Brush _MaximumBackground = SystemColors.WindowBrush;
        public Brush MaximumBackground
        {
            get { return _MaximumBackground; }
            set
            {
                _MaximumBackground = value;
                NotifyPropertyChanged("MaximumBackground");
            }
        }
        private FontWeight _MaximumFontWeight;
        public FontWeight MaximumFontWeight
        {
            get { return _MaximumFontWeight; }
            set
            {
                _MaximumFontWeight = value;
                NotifyPropertyChanged("MaximumFontWeight");
            }
        }

        private Brush _UnitStringLabelForeground;
        private Brush _UnitStringLabelBackground;
        public Brush UnitStringLabelForeground
        {
            get { return _UnitStringLabelForeground; }
            set
            {
                _UnitStringLabelForeground = value;
                NotifyPropertyChanged("UnitStringLabelForeground");
            }
        }
        public Brush UnitStringLabelBackground
        {
            get { return _UnitStringLabelBackground; }
            set
            {
                _UnitStringLabelBackground = value;
                NotifyPropertyChanged("UnitStringLabelBackground");
            }
        }

        private FontWeight _UnitStringLabelFontWeight = FontWeights.Bold;
        public FontWeight UnitStringLabelFontWeight
        {
            get { return _UnitStringLabelFontWeight; }
            set
            {
                _UnitStringLabelFontWeight = value;
                NotifyPropertyChanged("UnitStringLabelFontWeight");
            }
        }

        private Brush _DefaultUnitStringForeground = SystemColors.WindowTextBrush;
        private Brush _UnitStringForeground = SystemColors.WindowTextBrush;
        public Brush UnitStringForeground
        {
            get { return _UnitStringForeground; }
            set
            {
                _UnitStringForeground = value;
                NotifyPropertyChanged("UnitStringForeground");
            }
        }

        private Brush _DefaultUnitStringBackground = SystemColors.WindowBrush;
        private Brush _UnitStringBackground = SystemColors.WindowBrush;
        public Brush UnitStringBackground
        {
            get { return _UnitStringBackground; }
            set
            {
                _UnitStringBackground = value;
                NotifyPropertyChanged("UnitStringBackground");
            }
        }
        private FontWeight _UnitStringFontWeight;
        public FontWeight UnitStringFontWeight
        {
            get { return _UnitStringFontWeight; }
            set
            {
                _UnitStringFontWeight = value;
                NotifyPropertyChanged("UnitStringFontWeight");
            }
        }

        private string _UnitString;
        public string UnitString
        {
            get { return _UnitString; }
            set
            {
                _UnitString = value;
                NotifyPropertyChanged("UnitString");
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Changing UnitSystem does not reconvert values already loaded. Only the next Model
        /// assignment and the Minimum and Maximum setters read it.
        /// </summary>
        public UnitSelection _UnitSystem;
        public UnitSelection UnitSystem
        {
            get { return _UnitSystem; }
            set
            {
                _UnitSystem = value;
                NotifyPropertyChanged("UnitSystem");
            }
        }
        private NumericParItem _Model;
        private NumericParItem Model
        {
            get { return _Model; }
            set
            {
                // _Model is stored first because the Value setter below writes the parsed number
                // back into it.
                _Model = value;
                
                Name = TrimWhitespaceAndNulls(value.Name);
                // Only English selects the English format; Metric and any other enum value fall
                // through to the metric one.
                byte[] format;
                // Formatting
                switch (UnitSystem)
                {
                    case UnitSelection.English:
                        format = value.EnglishFormat;
                        break;
                    case UnitSelection.Metric:
                    default:
                        format = value.MetricFormat;
                        break;
                }
                //Deal with exceptional M1000 encoding of format->
                if (value is M1000NumericParItem)
                {
                    // M1000 items carry their digit counts directly. For example, displayDigits 6
                    // and decimalDigits 2 give 4 integral and 2 fractional digits.
                    M1000NumericParItem m1000value = (value as M1000NumericParItem);
                    FractionalDigits = m1000value.decimalDigits;
                    IntegralDigits = m1000value.displayDigits - m1000value.decimalDigits;
                }
                else
                {
                    // Other items derive both counts from the format bytes through NumericParItem.
                    FractionalDigits = NumericParItem.GetFractionalDigits(format);
                    IntegralDigits = NumericParItem.GetIntegralDigits(format);
                }
                UnitString = NumericParItem.ParseUnitString(format).Trim();
                // MaxDigits is computed before the padding below, so integral 1 and fractional 2
                // give MaxDigits 4 even though IntegralDigits then becomes 3.
                MaxDigits = FractionalDigits + IntegralDigits + 1; // It's to easier to increment by one to account for decimal point.

                // Pads the integral part until the two counts total at least 5. Integral 1 and
                // fractional 2 sum to 3, so IntegralDigits grows by 2 to 3.
                if (IntegralDigits + FractionalDigits < 5)
                {
                    IntegralDigits += 5 - (IntegralDigits + FractionalDigits);
                }
                // Consider based on digits for scale factor 
                ScaleFactor = FractionalDigits > 0 ? (int)Math.Pow(10, FractionalDigits) : 1;

                // Set the value, min and max
                Format = string.Format("#{0}.{1}", IntegralDigits, FractionalDigits);
                // ScaleFactor is 10 to the power FractionalDigits: 100 for two digits and 1 for
                // none. The Format text built from the padded counts reads like #3.2. Limits go
                // straight to the backing fields so that the Minimum and Maximum setters, which
                // write back into the model, are bypassed.
                switch (UnitSystem)
                {
                    case UnitSelection.English:
                        _Minimum = NumericParItem.ApplyScaleFactor(value.EnglishMin, ScaleFactor);
                        _Maximum = NumericParItem.ApplyScaleFactor(value.EnglishMax, ScaleFactor);
                        break;
                    case UnitSelection.Metric:
                    default:
                        _Minimum = NumericParItem.ApplyScaleFactor(value.MetricMin, ScaleFactor);
                        _Maximum = NumericParItem.ApplyScaleFactor(value.MetricMax, ScaleFactor);
                        break;
                }
                // This runs the full Value setter. Because formatValue starts true, the first
                // assignment is padded and validated. DefaultValue still holds its earlier value
                // at this point, so the constructor decides the palette again afterwards.
                Value = Convert.ToString(NumericParItem.ApplyScaleFactor(value.Value, ScaleFactor));
                // Captures the loaded text as the baseline, bypassing the write-once setter so
                // that a reload replaces it.
                valueInFile = Value;

                if (value is M1000NumericParItem)
                {
                    M1000NumericParItem m1000Value = (value as M1000NumericParItem);
                    DefaultValue = Convert.ToString(NumericParItem.ApplyScaleFactor(m1000Value.DefaultValue, ScaleFactor));
                }
                else
                {
                    // Only M1000 items get a default. Others get null, which CheckIfDefault always
                    // treats as being at the default.
                    DefaultValue = null;
                }


                // Compares the baseline with its padded form. A valid loaded value has already
                // been padded, so it starts unmodified. An out-of-range 7 with two fractional
                // digits stays 7, differs from 7.00, and starts modified.
                IsModified = valueInFile != FormatDecimalDigits(Value);

                NotifyPropertyChanged("Model");
            }
        }
        /// <summary>
        /// Pads with trailing zeros up to FractionalDigits places, adding a leading 0 or a trailing
        /// point as needed. With two digits, .5 becomes 0.5 and then 0.50, and 7 becomes 7. and
        /// then 7.00. A longer fraction such as 1.234 is left as is, not rounded. Null, and any
        /// text when FractionalDigits is 0, come back unchanged.
        /// </summary>
        private string FormatDecimalDigits(string numericString)
        {
            if (numericString == null)
            {
                return numericString;
            }
            if (this.FractionalDigits == 0)
            {
                return numericString;
            }
            if (numericString.IndexOf('.') == 0)
            {
                numericString = '0' + numericString;
            }
            else if (numericString.IndexOf('.') == -1)
            {
                numericString = numericString + '.';
            }
            // The loop count is the number of missing digits: for 0.5 with two digits it is 2 + 1
            // + 1 - 3 = 1 zero. A zero or negative count adds nothing.
            for (int i = FractionalDigits + numericString.IndexOf('.') + 1 - numericString.Length; i > 0; i--)
            {
                numericString = numericString + '0';
            }

            return numericString;
        }

        private string _DefaultValue;
        public string DefaultValue
        {
            get { return _DefaultValue; }
            set
            {
                // DefaultValue is stored padded so that CheckIfDefault can compare it as text with
                // the padded Value.
                _DefaultValue = FormatDecimalDigits(value);
                NotifyPropertyChanged("DefaultValue");
            }
        }

        /// <summary>
        /// Parses Value as a whole number, so any text with a decimal point, such as 5.00, gives
        /// null.
        /// </summary>
        protected override int? iValue
        {
            get { 
                int number;
                if(int.TryParse(this.Value, out number))
                {
                    return number;
                }
                return null;
            }
        }
        /// <summary>
        /// Holds the validity last recorded by Validate or by the constructor; Validate switches
        /// palettes when a new result differs from it.
        /// </summary>
        private bool _ValueIsValid;
        protected string _Value;
        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Formatting runs when the text contains the U+001A character, which is then
                // stripped, or when formatValue is set. formatValue is cleared after one use, so
                // it applies only to the first assignment unless FormatValue is set true again.
                bool setFormat = value.Contains("\u001A") || formatValue; 
                if (setFormat) { formatValue = false;  value = value.Replace("\u001A", ""); }
                // The raw text is stored and validated before any padding, so the range and format
                // checks see what was typed.
                _Value = value;
                Validate();
                try
                {
                    // Writes the reverse-scaled number into the model, parsed with the current
                    // culture. Text that does not parse as a double leaves the model unchanged and
                    // is only logged to the console.
                    _Model.Value = NumericParItem.ApplyReverseScaleFactor(Convert.ToDouble(value), ScaleFactor);
                }
                catch (FormatException)
                {
                    Console.WriteLine("Formating exception");
                }
                // Padding applies only to valid values, and validation then reruns on the padded
                // text.
                if (_ValueIsValid && setFormat)
                {
                    
                    _Value = FormatDecimalDigits(value);
                    Validate();
                }
                // IsModified is recomputed only on formatting assignments; plain assignments keep
                // the previous flag.
                if (setFormat)
                {
                    int? iValue = this.iValue;
                    int iValueInFile;
                    // When both texts are whole numbers they are compared as integers, so 05 and 5
                    // count as equal. Otherwise the padded text is compared with ValueInFile: with
                    // two digits, 5 becomes 5.00 and matches a baseline of 5.00.
                    if (iValue != null && int.TryParse(ValueInFile, out iValueInFile))
                    {
                        IsModified = !(iValue == iValueInFile);

                    }
                    else
                    {
                        IsModified = FormatDecimalDigits(value) != ValueInFile;
                    }
                }
                
                NotifyPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Makes the current Value the baseline for later IsModified comparisons. It does not
        /// itself clear IsModified.
        /// </summary>
        public override void HandleSave()
        {
            valueInFile = Value;
        }

        /// <summary>
        /// Holds text such as #3.2, built from the padded digit counts in the Model setter.
        /// </summary>
        protected string _Format;
        public string Format
        {
            get { return _Format; }
            set
            {
                _Format = value;
                NotifyPropertyChanged("Format");
            }
        }

        /// <summary>
        /// The string value of the lowest number possible for this item, formatted based on the model's formatting.
        /// </summary>
        public string MinimumString { get { return _Minimum.ToString(string.Format("F{0}", FractionalDigits)); } }
        /// <summary>
        /// Holds the scaled display value. MinimumString formats it with FractionalDigits places,
        /// so with F2 a value of 0.5 shows as 0.50.
        /// </summary>
        protected double _Minimum;
        public double Minimum
        {
            get { return _Minimum; }
            // Writes the reverse-scaled limit into the model field for the active unit system
            // only: English goes to the English limit, and any other value goes to the metric one.
            set
            {
                _Minimum = value;
                switch (UnitSystem)
                {
                    case UnitSelection.English:
                        _Model.EnglishMin = NumericParItem.ApplyReverseScaleFactor(value, ScaleFactor);
                        break;
                    case UnitSelection.Metric:
                    default:
                        _Model.MetricMin = NumericParItem.ApplyReverseScaleFactor(value, ScaleFactor);
                        break;
                }

                NotifyPropertyChanged("Minimum");
            }
        }
       
        /// <summary>
        /// The string value of the highest number possible for this item, formatted based on the model's formatting.
        /// </summary>
        public string MaximumString { get { return _Maximum.ToString(string.Format("F{0}", FractionalDigits)); } }
        protected double _Maximum;
        public double Maximum
        {
            get { return _Maximum; }
            // Mirrors the Minimum setter for the upper limit.
            set
            {
                _Maximum = value;
                switch (UnitSystem)
                {
                    case UnitSelection.English:
                        _Model.EnglishMax = NumericParItem.ApplyReverseScaleFactor(value, ScaleFactor);
                        break;
                    case UnitSelection.Metric:
                    default:
                        _Model.MetricMax = NumericParItem.ApplyReverseScaleFactor(value, ScaleFactor);
                        break;
                }
                NotifyPropertyChanged("Maximum");
            }
        }
        #endregion
        /// <summary>
        /// When false, SetColorPalette returns immediately, freezing the current colors.
        /// </summary>
        private bool allowPalletChanges;
        #region constructors
        /// <summary>
        /// Leaves the model unset; only the other constructors run the Model setter.
        /// </summary>
        public NumericItem(string driveVersion) : base(driveVersion)
        {

        }
        /// <summary>
        /// Uses metric units.
        /// </summary>
        public NumericItem(string driveVersion, NumericParItem item) : this(driveVersion, item,  UnitSelection.Metric)
        {
            
        }
        /// <summary>
        /// Creates a new NumericItem which inherits properties from NumParItem.
        /// </summary>
        /// <param name="item">The par file NumericParItem for which we are creating a new ViewModel.</param>
        public NumericItem(string driveVersion, NumericParItem item, UnitSelection units, bool allowPalletChanges = true, bool? IsModified = null) : this(driveVersion)
        {
            // The unit system is set first because the Model setter reads it to choose the format
            // and limits.
            UnitSystem = units;
            // The field is set to true whatever the parameter says, so that the palette call below
            // still takes effect; the parameter is applied afterwards.
            this.allowPalletChanges = true;
            Model = item;
            // Validity is reset from the range check alone, so the palette decision below does not
            // use the digit-count format check.
            _ValueIsValid = InRange;
            SubMenu = item.SubMenuNo;
            Menu = item.MenuNo;

            if (item is M1000NumericParItem)
            {
                M1000NumericParItem m1000Value = (item as M1000NumericParItem);
                DefaultValue = Convert.ToString(NumericParItem.ApplyScaleFactor(m1000Value.DefaultValue, ScaleFactor));
            }
            // A locked item shows the default palette and then stops reacting. Otherwise an
            // out-of-range value gets the error palette, and a value differing from its default
            // gets the changed palette. A valid value at its default keeps the palette Validate
            // chose while loading.
            if (!allowPalletChanges)
            {
                SetColorPalette(PALETTE_DEFAULT);
                this.allowPalletChanges = false;
            }
            else if (!_ValueIsValid)
            {
                SetColorPalette(PALETTE_ERROR);
            }
            else if (!CheckIfDefault())
            {
                SetColorPalette(PALETTE_CHANGED);
            }

            // A supplied flag overrides the IsModified value computed while loading, by writing
            // the base class backing field directly.
            if (IsModified != null)
            {
                this._IsModified = (bool)IsModified;
            }
        }

        #endregion
        /// <summary>
        /// Stays true until the first Value assignment, so the value loaded by the Model setter is
        /// always padded. Setting FormatValue true makes the next assignment pad the text and
        /// recompute IsModified.
        /// </summary>
        bool formatValue = true;
        public bool FormatValue
        {
            set { formatValue = value;  }
            get { return formatValue; }
            
        }
        /// <summary>
        /// Sets the brushes of every column at once; label brushes and font weights are left
        /// unchanged.
        /// </summary>
        public override void SetColorPalette(int palette)
        {
            if (!allowPalletChanges)
            {
                return;
            }
            switch (palette)
            {

                // Error: every column uses the base class error brushes.
                case PALETTE_ERROR:
                    NameForeground = errorForeground;
                    NameBackground = errorBackground;
                    ValueForeground = errorForeground;
                    ValueBackground = errorBackground;
                    MinimumForeground = errorForeground;
                    MinimumBackground = errorBackground;
                    DefaultBackground = errorBackground;
                    DefaultForeground = errorForeground;
                    MaximumForeground = errorForeground;
                    MaximumBackground = errorBackground;
                    UnitStringForeground = errorForeground;
                    UnitStringBackground = errorBackground;
                    break;
                // Disabled: every column shows gray text on a light gray background.
                case PALETTE_DISABLED:
                    NameForeground = Brushes.Gray;
                    NameBackground = Brushes.LightGray;
                    ValueForeground = Brushes.Gray;
                    ValueBackground = Brushes.LightGray;
                    MinimumForeground = Brushes.Gray;
                    MinimumBackground = Brushes.LightGray;
                    DefaultForeground = Brushes.Gray;
                    DefaultBackground = Brushes.LightGray;
                    MaximumForeground = Brushes.Gray;
                    MaximumBackground = Brushes.LightGray;
                    UnitStringForeground = Brushes.Gray;
                    UnitStringBackground = Brushes.LightGray;
                    break;
                // Changed: only the value column uses the changed-from-default brushes. The
                // default-value column takes the minimum column's default brushes.
                case PALETTE_CHANGED:
                    NameForeground = this._DefaultNameForeground;
                    NameBackground = this._DefaultNameBackground;
                    ValueForeground = this.ChangedFromDriveDefaultForeground;
                    ValueBackground = this.ChangedFromDriveDefaultBackground;
                    MinimumForeground = _DefaultMinimumForeground;
                    MinimumBackground = this._DefaultMinimumBackground;
                    DefaultBackground = this._DefaultMinimumBackground;
                    DefaultForeground = this._DefaultMinimumForeground;
                    MaximumForeground = this._DefaultMaximumForeground;
                    MaximumBackground = this._DefaultMaximumBackground;
                    UnitStringForeground = this._DefaultUnitStringForeground;
                    UnitStringBackground = this._DefaultUnitStringBackground;
                    break;
                // Default, and any unknown palette id: default brushes everywhere, with nulls for
                // the default-value column, which its setters turn into the system brushes.
                case PALETTE_DEFAULT:
                default:
                    NameForeground = this._DefaultNameForeground;
                    NameBackground = this._DefaultNameBackground;
                    ValueForeground = this._DefaultValueForeground;
                    ValueBackground = this._DefaultValueBackground;
                    MinimumForeground = _DefaultMinimumForeground;
                    MinimumBackground = this._DefaultMinimumBackground;
                    DefaultBackground = null;
                    DefaultForeground = null;
                    MaximumForeground = this._DefaultMaximumForeground;
                    MaximumBackground = this._DefaultMaximumBackground;
                    UnitStringForeground = this._DefaultUnitStringForeground;
                    UnitStringBackground = this._DefaultUnitStringBackground;
                    break;
            }
        }
        /// <summary>
        /// The range is inclusive, Minimum &lt;= value &lt;= Maximum. Text that does not parse as a
        /// number counts as out of range.
        /// </summary>
        private bool InRange
        {
            get
            {
                try
                {
                    return this.Maximum >= Convert.ToDouble(this.Value) && this.Minimum <= Convert.ToDouble(this.Value);
                }
                catch (FormatException)
                {
                    return false;
                }
            }
        }
        public void Validate()
        {
            // Validity requires both the range check and ValidateFormat to pass.
            bool currentlyValid = this.InRange && this.ValidateFormat();
            // When validity changes, a now-valid value gets the default or changed palette, and a
            // now-invalid value gets the error palette.
            if ((!currentlyValid && this._ValueIsValid) || (currentlyValid && !this._ValueIsValid))
            {
                this._ValueIsValid = currentlyValid;
                if (this._ValueIsValid)
                {
                    if (CheckIfDefault())
                    {
                        SetColorPalette(PALETTE_DEFAULT);
                    }
                    else
                    {
                        SetColorPalette(PALETTE_CHANGED);
                    }
                }
                else
                {
                    SetColorPalette(PALETTE_ERROR);
                }
            }
            else
            {
                // When validity is unchanged, a valid value is recolored because it may have moved
                // to or from its default. An invalid value keeps its error palette without a new
                // call.
                if (currentlyValid)
                {
                    if (!CheckIfDefault())
                    {
                        SetColorPalette(PALETTE_CHANGED);
                    }
                    else
                    {
                        SetColorPalette(PALETTE_DEFAULT);
                    }
                }
            }
        }

        /// <summary>
        /// Items without a default are always treated as at their default, so this check never
        /// gives them the changed palette.
        /// </summary>
        private bool CheckIfDefault()
        {
            if (DefaultValue == null)
            {
                return true;
            }
            return FormatDecimalDigits(Value) == DefaultValue;
        }

        /// <summary>
        /// Digit counts are checked only when the text has a decimal point. With 3 integral and 2
        /// fractional digits, -123.45 passes and 1234.5 fails, while 12345 has no point and passes
        /// here, leaving the range check in Validate to judge it.
        /// </summary>
        public bool ValidateFormat()
        {
            bool valid = true;
            string[] splitString = Value.Split('.');
            // A leading minus sign does not count as an integral digit.
            splitString[0] = splitString[0].TrimStart('-');

            if (splitString.Length > 1)
            {
                if (splitString[0].Length > IntegralDigits || splitString[1].Length > FractionalDigits)
                {
                    valid = false;
                }
            }

            return valid;
        }

    }
}
