/*
 * Base for every parameter item, identified by menu, submenu and item number and serialized by
 * data contract. The known types let ParItem-typed members carry the listed subclasses.
 */
using System.Runtime.Serialization;

namespace ParLib.Items
{
    [DataContract]
    [KnownType(typeof(NumericParItem))]
    [KnownType(typeof(ListParItem))]
    [KnownType(typeof(LogicParItem))]
    [KnownType(typeof(LogicConfParItem))]
    [KnownType(typeof(LogicFuncParItem))]
    [KnownType(typeof(M1000NumericParItem))]
    public abstract class ParItem
    {
        [DataMember]
        public int MenuNo { get; set; }

        [DataMember]
        public int SubMenuNo { get; set; }

        [DataMember]
        public int ItemNo { get; set; }

        [DataMember]
        public int TypeNo { get; set; }

        /// <summary>
        /// True for items made with new. DataContractSerializer skips initializers, so a
        /// deserialized item gets false unless the data carries ShouldBeUploaded.
        /// </summary>
        private bool shouldBeUploaded = true;

        [DataMember]
        public virtual int Value { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string StandardName { get; set; }

        [DataMember]
        public bool isMonitor { get; set; }

        [DataMember]
        public bool ShouldBeUploaded
        {
            get
            {
                return shouldBeUploaded;
            }
            set
            {
                shouldBeUploaded = value;
            }
        }

        public bool EqualsLocation(ParItem other)
        {
            // Ignores TypeNo, Value and names. The argument must not be null.
            return MenuNo == other.MenuNo && SubMenuNo == other.SubMenuNo && ItemNo == other.ItemNo;
        }
    }
}
