/*
 * Extends a numeric item with sign, digit counts and a default for the MemoBus path, where digit
 * counts come from fields rather than format bytes.
 */
using System.Runtime.Serialization;

namespace ParLib.Items {
    [DataContract]
    public class M1000NumericParItem : NumericParItem {
        [DataMember]
        public bool hasSign { get; set; }

        [DataMember]
        public int displayDigits{ get; set; }
        [DataMember]
        public int decimalDigits { get; set; }

        [DataMember]
        public int DefaultValue { get; set; }

        /// <summary>
        /// Example: 5 display digits with 2 decimal digits gives 3 integral digits.
        /// </summary>
        public static int GetM1000IntegralDigits(M1000NumericParItem item) {
            return (item.displayDigits - item.decimalDigits);
        }

        public static int GetM1000FractionalDigits(M1000NumericParItem item) {
            return item.decimalDigits;
        }
    }
}
