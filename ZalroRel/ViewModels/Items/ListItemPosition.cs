/*
 * Wraps one position of a list parameter as a bindable item. Assigning Model copies the position's
 * name and numeric value into this item. Value is also exposed as iValue, which the base class
 * uses to track modification.
 */
using ZalroRel.ViewModels;
using ParLib.Items;
using ParLib.Protocols;


namespace ZalroRel.ViewModels.Items
{
    public class ListItemPosition : ParItem
    {
        private ListParItem.Position _Model;
        protected int _Value;

        public ParLib.Items.ListParItem.Position Model
        {
            get
            {
                return _Model;
            }

            set
            {
                _Model = value;
                Name = value.Name;
                // Assigning Name first lets the base class record a standard name when the
                // position's name matches the standard pattern.
                Value = value.Value;
                NotifyPropertyChanged("Model");
            }
        }

        /// <summary>
        /// Gives the base class's IsModified check the current number to compare against the last
        /// recorded one.
        /// </summary>
        protected override int? iValue => Value;
        public int Value
        {
            get
            {
                return _Value;
            }

            set
            {
                _Value = value;
                NotifyPropertyChanged("Value");
            }
        }

        public ListItemPosition(string DriveVersion) : base(DriveVersion) { }

        public ListItemPosition(string DriveVersion, ListParItem.Position item) : this(DriveVersion)
        {
            Model = item;
        }
    }
}
