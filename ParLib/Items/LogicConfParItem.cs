/*
 * Describes the type-51 record: 20 bytes with a big-endian 4-byte value at 0 and a 16-byte name at
 * 4.
 */
using System.Runtime.Serialization;

namespace ParLib.Items {
    [DataContract]
    public class LogicConfParItem : ParItem {
        public const int TYPEID = 51;

        public const int OFFSET_VALUE = 0;
        public const int OFFSET_NAME = 4;

        public const int LENGTH_VALUE = 4;
        public const int LENGTH_NAME = 16;

        public const int LENGTH = 20;

        public LogicConfParItem() {
        }
    }
}
