/*
 * Adds a default value to a list item, set by UpdateListParItem on default reads.
 */
using System.Runtime.Serialization;

namespace ParLib.Items {
    [DataContract]
    public class M1000ListParItem : ListParItem {
        [DataMember]
        public int DefaultValue { get; set; }

        public M1000ListParItem() : base() { }
    }
}
