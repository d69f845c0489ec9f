/*
 * Holds a list parameter: a 22-byte header (4-byte value, count, 16-byte name) followed by 18-byte
 * positions of a 16-byte name and a 2-byte value, so position i starts at 22 + 18 × i.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ParLib.Items {
    [DataContract]
    public class ListParItem : ParItem {
        public const int TYPEID = 50;

        public const int OFFSET_VALUE = 0;
        public const int OFFSET_COUNT = 4;
        public const int OFFSET_COUNT_ALTAVIA = 5;
        /// <summary>
        /// The Hpv900S2 path reads a part byte at 4 and a one-byte count at 5, overlapping the
        /// two-byte count field.
        /// </summary>
        public const int OFFSET_PART_ALTAVIA = 4;
        public const int OFFSET_NAME = 6;
        public const int OFFSET_POSITIONS = 22;

        public const int LENGTH_VALUE = 4;
        public const int LENGTH_COUNT = 2;
        public const int LENGTH_COUNT_ALTAVIA = 1;
        public const int LENGTH_PART_ALTAVIA = 1;
        public const int LENGTH_NAME = 16;

        public const int LENGTH = 22;


        [DataMember]
        public List<Position> Positions { get; set; }

        /// <summary>
        /// The parameterless constructor starts with an empty list, so positions can be appended
        /// without a null check.
        /// </summary>
        public ListParItem()
            : this(new List<Position>()) {
        }

        public ListParItem(List<Position> list) {
            Positions = list;
        }

        public class Position {
            public const int OFFSET_NAME = 0;
            public const int OFFSET_VALUE = 16;
            public const int LENGTH_NAME = 16;
            public const int LENGTH_VALUE = 2;
            public const int LENGTH = 18;

            [DataMember]
            public int Value { get; set; }
            [DataMember]
            public string Name { get; set; }
        }
    }
}
