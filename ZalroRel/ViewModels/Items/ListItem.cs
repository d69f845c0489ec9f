/*
 * Wraps a ListParItem parameter as a WPF-bindable item: it exposes the chosen list entry, its
 * default, and a set of brushes and font weights that views bind to. Setting Model copies the
 * parameter's name and value, rebuilds Positions, and selects the entry that matches the current
 * value. Choosing SelectedPosition or Value writes the number back into the model, recomputes
 * IsModified against DefaultValue and recolours through SetColorPalette. Every property setter
 * raises NotifyPropertyChanged so bound controls refresh. Order matters: Positions must exist
 * before Model is assigned, and Model before Value, because each setter relies on the earlier one.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ParLib.Items;
using System.Collections.ObjectModel;

namespace ZalroRel.ViewModels.Items {
    /// <summary>
    /// Items built with the single-argument constructor have no Positions collection and no Model,
    /// so Model, Value and SelectedPosition must not be set on them.
    /// </summary>
    public class ListItem : ParItem {
        private Brush _ValueLabelForeground;
        private Brush _ValueLabelBackground;
        /// <summary>
        /// Label font weights start bold. The value, default and other weights keep the FontWeight
        /// default until something assigns them.
        /// </summary>
        private System.Windows.FontWeight _ValueLabelFontWeight = FontWeights.Bold;

        /// <summary>
        /// These start null and get brushes from SetColorPalette, which the Value setter calls
        /// whenever allowPalleteChanges is true.
        /// </summary>
        private Brush _ValueForeground;
        private Brush _ValueBackground;
        private System.Windows.FontWeight _ValueFontWeight;

        /// <summary>
        /// The default palette case copies these back into ValueForeground and ValueBackground.
        /// </summary>
        private Brush _DefaultValueForeground = SystemColors.WindowTextBrush;
        private Brush _DefaultValueBackground = SystemColors.WindowBrush;

        private Brush _DefaultLabelForeground = SystemColors.WindowTextBrush;
        private Brush _DefaultLabelBackground = SystemColors.WindowBrush;
        private System.Windows.FontWeight _DefaultLabelFontWeight = FontWeights.Bold;
        /// <summary>
        /// This reads a static field because an instance field initializer cannot read another
        /// instance field.
        /// </summary>
        private System.Windows.Media.Brush _DefaultForeground = DefaultInitialForeground;
        /// <summary>
        /// This is an instance field used only by the default palette case. _DefaultBackground
        /// itself starts null until a palette is applied.
        /// </summary>
        private readonly System.Windows.Media.Brush DefaultInitialBackground = SystemColors.WindowBrush;
        private System.Windows.Media.Brush _DefaultBackground;
        private System.Windows.FontWeight _DefaultFontWeight;

        private Brush _OtherLabelForeground = SystemColors.WindowTextBrush;
        private Brush _OtherLabelBackground = SystemColors.WindowBrush;
        private System.Windows.FontWeight _OtherLabelFontWeight = FontWeights.Bold;
        /// <summary>
        /// This uses the same static-field pattern as _DefaultForeground, for the same initializer
        /// reason.
        /// </summary>
        private System.Windows.Media.Brush _OtherForeground = _DefaultOtherForeground;
        private readonly System.Windows.Media.Brush _DefaultOtherBackground = SystemColors.WindowBrush;
        private System.Windows.Media.Brush _OtherBackground;
        private System.Windows.FontWeight _OtherFontWeight;

        /// <summary>
        /// This is the backing field for Model, and the Value setter writes every new value through
        /// to it.
        /// </summary>
        private ListParItem _Model;

        private int _DefaultValue;
        private string _DefaultValueString;

        /// <summary>
        /// Subclasses that write this field directly bypass the model write-through, the IsModified
        /// update and the recolouring done by the Value setter.
        /// </summary>
        protected int _Value;
        protected ListItemPosition _SelectedPosition;
        /// <summary>
        /// When false, SetColorPalette changes nothing, so every brush keeps what it last held,
        /// including null.
        /// </summary>
        public bool allowPalleteChanges;

        public ListItem(string DriveVersion) : base(DriveVersion) { }

        public ListItem(string DriveVersion, ListParItem item, bool allowPalleteChanges = true) : base(DriveVersion) {
            this.allowPalleteChanges = allowPalleteChanges;
            // This must run before Model is assigned, because the Model setter clears and refills
            // this collection.
            Positions = new ObservableCollection<ListItemPosition>();
            // The Model setter sets Name and Value, sets a first DefaultValue, then fills
            // Positions and selects the matching entry.
            Model = item;
            SubMenu = item.SubMenuNo;
            Menu = item.MenuNo;
            // DefaultValue is assigned again here because on the Model setter's own call Positions
            // was still empty, so no entry name could be found. With the list now filled,
            // DefaultValueString can be set.
            if (item is M1000ListParItem m1000Item) {
                DefaultValue = m1000Item.DefaultValue;
                HasDefault = true;
            } else {
                // With no M1000 default, DefaultValue stays equal to the Value copied by the Model
                // setter. For example, Value 3 gives DefaultValue 3, and the check below picks
                // PALETTE_DEFAULT.
                HasDefault = false;
            }
            // The Model setter compared Value with the old default, because DefaultValue was set
            // after Value. This line recolours using the final default. PALETTE_DEFAULT means
            // unchanged and PALETTE_CHANGED means changed.
            if (Value == DefaultValue) { SetColorPalette(PALETTE_DEFAULT); } else { SetColorPalette(PALETTE_CHANGED); }
        }

        /// <summary>
        /// Runs synchronously on the UI thread, because the brushes are bound to WPF controls. A
        /// disabled item always gets PALETTE_DISABLED, whatever was asked for. When
        /// allowPalleteChanges is false nothing is recoloured, not even the disabled grey.
        /// </summary>
        public override void SetColorPalette(int palette) {
            // Invoke does not return until the lambda has run, and it needs Application.Current to
            // be non-null.
            Application.Current.Dispatcher.Invoke(new System.Action(() => {
              if (!IsEnabled) { palette = PALETTE_DISABLED; }
              if (allowPalleteChanges) {
                switch (palette) {
                  case PALETTE_DISABLED:
                    NameForeground = System.Windows.Media.Brushes.DarkGray;
                    NameBackground = System.Windows.Media.Brushes.LightGray;
                    ValueBackground = System.Windows.Media.Brushes.LightGray;
                    ValueForeground = System.Windows.Media.Brushes.DarkGray;
                    DefaultBackground = System.Windows.Media.Brushes.LightGray;
                    DefaultForeground = System.Windows.Media.Brushes.DarkGray;
                    break;

                  // Only the value brushes change here. Name, default and other brushes keep
                  // whatever they last held.
                  case PALETTE_CHANGED:
                    ValueBackground = ChangedFromDriveDefaultBackground;
                    ValueForeground = ChangedFromDriveDefaultForeground;
                    break;

                  // Any palette other than PALETTE_DISABLED or PALETTE_CHANGED restores the
                  // initial brushes, including the "Other" ones, which no other case touches.
                  default:
                    NameForeground = _DefaultNameForeground;
                    NameBackground = _DefaultNameBackground;
                    ValueBackground = _DefaultValueBackground;
                    ValueForeground = _DefaultValueForeground;
                    DefaultForeground = DefaultInitialForeground;
                    DefaultBackground = DefaultInitialBackground;
                    OtherForeground = _DefaultOtherForeground;
                    OtherBackground = _DefaultOtherBackground;
                    break;
                }
              }
            }));
        }
        public System.Windows.Media.Brush ValueLabelForeground {
            get => _ValueLabelForeground;
            set {
                _ValueLabelForeground = value;
                NotifyPropertyChanged("ValueLabelForeground");
            }
        }

        public System.Windows.Media.Brush ValueLabelBackground {
            get => _ValueLabelBackground;
            set {
                _ValueLabelBackground = value;
                NotifyPropertyChanged("ValueLabelBackground");
            }
        }

        public System.Windows.FontWeight ValueLabelFontWeight {
            get => _ValueLabelFontWeight;
            set {
                _ValueLabelFontWeight = value;
                NotifyPropertyChanged("ValueLabelFontWeight");
            }
        }

        public System.Windows.Media.Brush ValueForeground {
            get => _ValueForeground;
            set {
                _ValueForeground = value;
                NotifyPropertyChanged("ValueForeground");
            }
        }

        public System.Windows.Media.Brush ValueBackground {
            get => _ValueBackground;
            set {
                _ValueBackground = value;
                NotifyPropertyChanged("ValueBackground");
            }
        }

        public System.Windows.FontWeight ValueFontWeight {
            get => _ValueFontWeight;
            set {
                _ValueFontWeight = value;
                NotifyPropertyChanged("ValueFontWeight");
            }
        }

        public System.Windows.Media.Brush DefaultLabelForeground {
            get => _DefaultLabelForeground;
            set {
                _DefaultLabelForeground = value;
                NotifyPropertyChanged("DefaultLabelForeground");
            }
        }

        public System.Windows.Media.Brush DefaultLabelBackground {
            get => _DefaultLabelBackground;
            set {
                _DefaultLabelBackground = value;
                NotifyPropertyChanged("DefaultLabelBackground");
            }
        }

        public System.Windows.FontWeight DefaultLabelFontWeight {
            get => _DefaultLabelFontWeight;
            set {
                _DefaultLabelFontWeight = value;
                NotifyPropertyChanged("DefaultLabelFontWeight");
            }
        }

        public System.Windows.Media.Brush DefaultForeground {
            get => _DefaultForeground;
            set {
                _DefaultForeground = value;
                NotifyPropertyChanged("DefaultForeground");
            }
        }

        public System.Windows.Media.Brush DefaultBackground {
            get => _DefaultBackground;
            set {
                _DefaultBackground = value;
                NotifyPropertyChanged("DefaultBackground");
            }
        }

        public System.Windows.FontWeight DefaultFontWeight {
            get => _DefaultFontWeight;
            set {
                _DefaultFontWeight = value;
                NotifyPropertyChanged("DefaultFontWeight");
            }
        }

        public System.Windows.Media.Brush OtherLabelForeground {
            get => _OtherLabelForeground;
            set {
                _OtherLabelForeground = value;
                NotifyPropertyChanged("OtherLabelForeground");
            }
        }

        public System.Windows.Media.Brush OtherLabelBackground {
            get => _OtherLabelBackground;
            set {
                _OtherLabelBackground = value;
                NotifyPropertyChanged("OtherLabelBackground");
            }
        }

        public System.Windows.FontWeight OtherLabelFontWeight {
            get => _OtherLabelFontWeight;
            set {
                _OtherLabelFontWeight = value;
                NotifyPropertyChanged("OtherLabelFontWeight");
            }
        }

        public System.Windows.Media.Brush OtherForeground {
            get => _OtherForeground;
            set {
                _OtherForeground = value;
                NotifyPropertyChanged("OtherForeground");
            }
        }

        public System.Windows.Media.Brush OtherBackground {
            get => _OtherBackground;
            set {
                _OtherBackground = value;
                NotifyPropertyChanged("OtherBackground");
            }
        }

        public System.Windows.FontWeight OtherFontWeight {
            get => _OtherFontWeight;
            set {
                _OtherFontWeight = value;
                NotifyPropertyChanged("OtherFontWeight");
            }
        }
        public ListParItem Model {
            get => _Model;
            set {
                // _Model is stored first because the Value assignment two lines down writes into
                // Model.Value.
                _Model = value;
                // Name is stored trimmed rather than as the raw model text.
                Name =TrimWhitespaceAndNulls(value.Name);
                // At this point DefaultValue still holds the previous default (0 on first use).
                // The IsModified flag and palette set here can be redone when SelectedPosition is
                // set below or by the constructor's final check.
                Value = value.Value;
                if (value is M1000ListParItem item) {
                    DefaultValue = item.DefaultValue;
                    HasDefault = true;
                } else {
                    // Treating the current value as the default means a later Value assignment of
                    // the same number yields IsModified false.
                    DefaultValue = Value;
                    HasDefault = false;
                }
                // The entries are rebuilt from scratch on every Model assignment, each wrapped
                // with this item's driveVersion.
                Positions.Clear();
                foreach (ListParItem.Position position in value.Positions) {
                    var p = new ListItemPosition(driveVersion, position);
                    Positions.Add(p);
                    // Each match assigns SelectedPosition, which sets Value again. With duplicate
                    // values the last matching entry wins, and with no match SelectedPosition
                    // keeps its previous object.
                    if (position.Value == Model.Value)
                        SelectedPosition = p;
                }
                NotifyPropertyChanged("Model");
            }
        }

        public ObservableCollection<ListItemPosition> Positions { get; private set; }

        /// <summary>
        /// Only the constructor and the Model setter assign this. The entry name is looked up only
        /// while DefaultValueString is still null, so a later default does not replace a name
        /// already found. No change notification is raised for DefaultValue itself.
        /// </summary>
        public int DefaultValue {
            get => _DefaultValue;
            private set {
                _DefaultValue = value;
                if (_DefaultValueString == null) {
                    foreach (ListItemPosition position in Positions) {
                        if (position.Value == value) {
                            DefaultValueString = position.Name;
                            break;
                        }
                    }
                }
            }
        }

        public string DefaultValueString {
            get => _DefaultValueString;
            set {
                _DefaultValueString = value;
                NotifyPropertyChanged("DefaultValueString");
            }
        }
        public bool HasDefault { get; private set; } = false;

        /// <summary>
        /// This hands the base class the current value as an int? that is never null.
        /// </summary>
        protected override int? iValue => Value;

        public int Value {
            get => _Value;
            set {
                _Value = value;
                // Writing through keeps the model in step with the view, and it throws if Model
                // has not been set yet.
                Model.Value = value;
                // For example, with DefaultValue 2, a value of 5 gives IsModified true and
                // PALETTE_CHANGED, while a value of 2 gives false and PALETTE_DEFAULT.
                IsModified = value != DefaultValue;
                if (Value != DefaultValue) { SetColorPalette(PALETTE_CHANGED); } else { SetColorPalette(PALETTE_DEFAULT); }
                NotifyPropertyChanged("Value");
            }
        }

        public ListItemPosition SelectedPosition {
            get => _SelectedPosition;

            set {
                _SelectedPosition = value;
                // A null assignment throws here after the field is stored. Otherwise this also
                // updates IsModified and the colours through the Value setter.
                Value = value.Value;
                NotifyPropertyChanged("SelectedPosition");
            }
        }

        public ListItemPosition DefaultPosition {
            get {
                // This throws NoDefaultException when there is no default, and returns null when
                // the default number matches no entry.
                if (!HasDefault) { throw new NoDefaultException(); }
                foreach (ListItemPosition position in Positions) {
                    if (position.Value == DefaultValue)
                        return position;
                }
                return null;
            }
        }

        /// <summary>
        /// These are static so the instance initializers of _DefaultForeground and _OtherForeground
        /// can use them. The default palette case also restores the foregrounds from them.
        /// </summary>
        private static readonly System.Windows.Media.Brush DefaultInitialForeground = SystemColors.WindowTextBrush;
        private static readonly System.Windows.Media.Brush _DefaultOtherForeground = SystemColors.WindowTextBrush;
    }
}
