/*
 * Describes the type-49 record of 36 bytes: a 4-byte value, an 18-byte name and 14 format bytes
 * that the parser stores in Format as dash-separated hex pairs.
 */
using System.Runtime.Serialization;

namespace ParLib.Items {
    [DataContract]
    public class LogicParItem : ParItem {
        public const int TYPEID = 49;

        public const int OFFSET_VALUE = 0;
        public const int OFFSET_NAME = 4;
        public const int OFFSET_FORMAT = 22;

        public const int LENGTH_VALUE = 4;
        public const int LENGTH_NAME = 18;
        public const int LENGTH_FORMAT = 14;

        public const int LENGTH = 36;

        [DataMember]
        public string Format { get; set; }
    }
}
