/*
 * Holds a 66-byte numeric parameter record (value, name, English and metric format bytes, English
 * and metric limits) and turns raw values into scaled doubles. Convert picks the format for the
 * requested units, counts its 0x06 bytes and divides by the matching power of ten;
 * ApplyReverseScaleFactor goes the other way. ParseUnitString strips marker bytes from a format to
 * leave its unit text.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace ParLib.Items {
    [DataContract]
    public class NumericParItem : ParItem {
        public const int TYPEID = 48;

        public const int OFFSET_VALUE = 0;
        public const int OFFSET_NAME = 4;
        public const int OFFSET_ENGLISH_FORMAT = 22;
        public const int OFFSET_METRIC_FORMAT = 36;
        public const int OFFSET_ENGLISH_MAX = 50;
        public const int OFFSET_METRIC_MAX = 54;
        public const int OFFSET_ENGLISH_MIN = 58;
        public const int OFFSET_METRIC_MIN = 62;

        public const int LENGTH_VALUE = 4;
        public const int LENGTH_NAME = 18;
        public const int LENGTH_ENGLISH_FORMAT = 14;
        public const int LENGTH_METRIC_FORMAT = 14;
        public const int LENGTH_ENGLISH_MAX = 4;
        public const int LENGTH_METRIC_MAX = 4;
        public const int LENGTH_ENGLISH_MIN = 4;
        public const int LENGTH_METRIC_MIN = 4;

        /// <summary>
        /// Ends at the last field: 62 + 4 = 66 bytes, the minimum body ParseNumericParItem accepts.
        /// </summary>
        public const int LENGTH = OFFSET_METRIC_MIN + LENGTH_METRIC_MIN;

        [DataMember]
        public byte[] EnglishFormat { get; set; }
        [DataMember]
        public int EnglishMax { get; set; }
        [DataMember]
        public int EnglishMin { get; set; }
        [DataMember]
        public byte[] MetricFormat { get; set; }
        [DataMember]
        public int MetricMax { get; set; }
        [DataMember]
        public int MetricMin { get; set; }

        /// <summary>
        /// Counts bytes equal to the code of ch; an empty format gives 0 and a null one throws.
        /// </summary>
        private static int CountDigits(byte[] format, char ch) {
            int count = 0;
            foreach (byte b in format) {
                if (b == ch) {
                    ++count;
                }
            }

            return count;
        }

        public static int GetIntegralDigits(byte[] format) {
            return CountDigits(format, '\x0004');
        }

        public static int GetFractionalDigits(byte[] format) {
            return CountDigits(format, '\x0006');
        }

        public static double ApplyScaleFactor(int raw, int scaleFactor) {
            // Divides in double, so a zero factor yields infinity or NaN instead of throwing; 1234
            // with factor 100 gives 12.34.
            return System.Convert.ToDouble(raw) / scaleFactor;
        }

        // Scale through Int64 so that large inputs do not overflow
        // while the factored result is computed
        public static int ApplyReverseScaleFactor(double update, int scaleFactor)
        {
            // Convert.ToInt64 rounds to nearest with ties to even, so 1.25 × 10 = 12.5 becomes 12.
            return (int)System.Convert.ToInt64(update * scaleFactor);
        }
        

        public double Convert(int value, UnitSelection units) {
            // Any unit selection other than Metric uses the English format.
            byte[] format = (units == UnitSelection.Metric) ? MetricFormat : EnglishFormat;
            int tempFractDigits = GetFractionalDigits(format);
            int tempIntDigits = GetIntegralDigits(format);
            if(tempIntDigits+tempFractDigits < 5)
            {
                tempIntDigits += 5 - (tempIntDigits + tempFractDigits);
            }
            // If no decimal point (0) return raw value (1), else return value/factor
            int f = tempFractDigits > 0 ? (int)Math.Pow(10, tempFractDigits) : 1;
            return ApplyScaleFactor(value, f);
        }

        public static string ParseUnitString(byte[] format) {
            char[] noChars = new char[] { '\x0013', '\x0006', '\x0004', '\0'};
            StringBuilder sb = new StringBuilder();
            char prevChar = ' ';
            foreach (byte b in format) {
                char cb = (char)b;
                if (!noChars.Contains(cb)) {
                    // Keeps every byte that is not '.', and keeps '.' only when the previous byte
                    // was not 0x04; prevChar tracks dropped bytes too, so 0x04, '.', 0x06, 'm',
                    // 'm' gives "mm".
                    if (cb == '.' && prevChar != '\x0004' || cb != '.') {
                        sb.Append(cb);
                    }
                }
                prevChar = cb;
            }

            return sb.ToString();
        }
    }
}
