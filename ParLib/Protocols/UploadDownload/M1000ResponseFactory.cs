/*
 * Decodes M1000 parameter read replies. The value methods read the big-endian 16-bit word at bytes
 * 6 and 7 as signed or unsigned. processDetail unpacks a 14-byte descriptor from byte 8 into a
 * sign flag, decimal and display digit counts and a unit code. That code becomes display bytes
 * through a lookup table, after a register-keyed table may swap it for one chosen by the unit mode
 * fixed at construction. processDetail sets hasSign, which several value methods read, so it
 * should run for an item before its values are decoded.
 */
using ParLib.Items;
using ParLib.Protocols.UploadDownload.Messages;
using ParLib.Protocols.UploadDownload.Messages.MemoBus;
using ParLib.Workers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ParLib.Protocols.UploadDownload
{
    //--------------------------------------------------------------------------------
    // This class handle the conversion and (re)mapping process of the M1000 EEPROMS data.
    // It handle the followings:
    //      1. Conversion and Reorganize and extract bits methords for the unit value
    //         from the drive.
    //      2. Detailed and default output responses process.
    //      3. Three types of Unit remappings (Acceleration, Jerk and Speed).
    //--------------------------------------------------------------------------------
    public class M1000ResponseFactory
    {
        /// <summary>
        /// Unit selection fixed for the factory's lifetime; only ReMapUnit reads it.
        /// </summary>
        private M1000UnitSelection unitMode;
        /// <summary>
        /// Maps a unit code to display bytes. The same array instance is assigned to every item
        /// with that code, so changing one item's bytes in place changes the others too.
        /// </summary>
        private Dictionary<Byte, Byte[]> UnitLookupTable = new Dictionary<Byte, Byte[]>();
        /// <summary>
        /// Maps a register number to a remap category. processDetail replaces the unit code of any
        /// register listed here.
        /// </summary>
        private Dictionary<int, UnitRemappingType> UnitRemappingTable = new Dictionary<int, UnitRemappingType>();

        /// <summary>
        /// The tables are filled here. Dictionary.Add throws on a repeated key, so a duplicate
        /// entry in populateLookUpTable makes construction fail.
        /// </summary>
        public M1000ResponseFactory(M1000UnitSelection unitMode)
        {
            this.unitMode = unitMode;
            populateLookUpTable();
        }

        /// <summary>
        /// Dispatches on the message's runtime type; any message other than ReadMaxParam or
        /// ReadMinParam yields 0. Max honours hasSign while min is always signed. So a word of
        /// 0xFFFF reads as a max of 65535 on an unsigned item but as a min of -1.
        /// </summary>
        public int processInt(Byte[] data, MemoBusUploadDownloadMessage message, M1000NumericParItem curItem)
        {
            int result = 0;
            if (message is ReadMaxParam)
            {
                result = processMaxResponse(data, message, curItem);
            }
            else if (message is ReadMinParam)
            {
                result = processMinResponse(data, message, curItem);
            }
            return result;
        }
        /// <summary>
        /// Requires data of at least 8 bytes. Example: data[6]=0xFF and data[7]=0xFE give 0xFFFE,
        /// read as -2 when hasSign is true and as 65534 otherwise.
        /// </summary>
        public int processValue(Byte[] data, MemoBusUploadDownloadMessage message, M1000NumericParItem curItem)
        {
            //gets the data from the messages and prepares the bytes to be converted
            Byte[] byte_data = new Byte[] { data[6], data[7] };
            //base 100 bytes are always big endian so if we are running on an endian computer it must be flipped
            if (BitConverter.IsLittleEndian)
                Array.Reverse(byte_data);
            //some params are a signed value
            int index;
            if (curItem.hasSign == true)
            {
                index = BitConverter.ToInt16(byte_data, 0);
            }
            //otherwise the data must be unsigned
            else
            {
                index = BitConverter.ToUInt16(byte_data, 0);
            }
            return index;
        }

        /// <summary>
        /// Always unsigned, so a word of 0xFFFF returns 65535 whatever the item.
        /// </summary>
        public int processListDefault(Byte[] data, MemoBusUploadDownloadMessage message)
        {
            Byte[] byte_data = new Byte[] { data[6], data[7] };
            //base 100 bytes are always big endian so if we are running on an endian computer it must be flipped
            if (BitConverter.IsLittleEndian)
                Array.Reverse(byte_data);
            return BitConverter.ToUInt16(byte_data, 0);
        }
        /// <summary>
        /// Decodes exactly like processValue, so the same sign rule and 8-byte minimum apply.
        /// </summary>
        public int processDefault(Byte[] data, MemoBusUploadDownloadMessage message, M1000NumericParItem curItem)
        {
            //gets the data from the messages and prepares the bytes to be converted
            Byte[] byte_data = new Byte[] { data[6], data[7] };
            //base 100 bytes are always big endian so if we are running on an endian computer it must be flipped
            if (BitConverter.IsLittleEndian)
                Array.Reverse(byte_data);
            //some params are a signed value
            int index;
            if (curItem.hasSign == true)
            {
                index = BitConverter.ToInt16(byte_data, 0);
            }
            //otherwise the data must be unsigned
            else
            {
                index = BitConverter.ToUInt16(byte_data, 0);
            }
            return index;
        }


        /// <summary>
        /// Always signed, unlike processListDefault: a word of 0x8000 returns -32768 here but 32768
        /// there.
        /// </summary>
        public int processListValue(Byte[] data, MemoBusUploadDownloadMessage message, ListParItem curItem)
        {
            //gets the data from the messages and prepares the bytes to be converted
            Byte[] byte_data = new Byte[] { data[6], data[7] };
            //base 100 bytes are always big endian so if we are running on an endian computer it must be flipped
            if (BitConverter.IsLittleEndian)
                Array.Reverse(byte_data);
            return BitConverter.ToInt16(byte_data, 0);
        }

        /// <summary>
        /// Needs at least 22 bytes, because the descriptor is copied from bytes 8 to 21. A nonzero
        /// data[6] only marks the item as a monitor and leaves its sign, digits and units
        /// untouched.
        /// </summary>
        public void processDetail(Byte[] data, MemoBusUploadDownloadMessage message, M1000NumericParItem curItem)
        {
            Byte[] descriptor = new Byte[14];
            Buffer.BlockCopy(data, 8, descriptor, 0, 14);
            // BitArray numbers bits from the least significant bit of the first byte, so bit n is
            // bit n % 8 of descriptor[n / 8].
            BitArray holder = new BitArray(descriptor);
            if (data[6] == 0)
            {
                //set the sign of the unit (positive or negative)
                bool sign = holder.Get(60);
                curItem.hasSign = sign;

                // The two-byte array puts descriptor[7] first. The four bits taken are bits 6 and
                // 7 of descriptor[7], then bits 0 and 1 of descriptor[6]. Example:
                // descriptor[7]=0xC0 and descriptor[6]=0x01 set the lower three, so decimalDigits
                // becomes 1+2+4 = 7.
                Byte[] decimalByte = new Byte[] { descriptor[7], descriptor[6] };
                BitArray decArr = extractBits(decimalByte, 6, 4);
                Byte[] displayByte = new Byte[] { descriptor[6] };
                // Bits 2 to 5 of descriptor[6] give the display digit count, 0 to 15. For example,
                // descriptor[6]=0x14 sets bits 2 and 4, giving 1+4 = 5.
                BitArray dispArr = extractBits(displayByte, 2, 4);

                //after the unit value gathering and reorgainization process, 
                //it is ready for converting.
                Byte[] specByte = new byte[] { descriptor[8] };
                // Bits 1 to 7 of descriptor[8], which is the byte shifted right once: 0x3C gives
                // 30, shown as "m/s" by the table. Seven bits cap the code at 127, so the table
                // codes 161 to 255 are reached only through ReMapUnit.
                BitArray unitSpecArr = extractBits(specByte, 1, 7);
                Byte[] unitCode = new Byte[1];
                int[] decimalDigits = new int[1];
                int[] displayDigits = new int[1];

                // BitArray.CopyTo packs bit 0 into the lowest bit of the target's first element.
                // Each result is therefore the extracted bits read as a small unsigned number.
                unitSpecArr.CopyTo(unitCode, 0);
                decArr.CopyTo(decimalDigits, 0);
                dispArr.CopyTo(displayDigits, 0);
                Byte[] unitFormat;  //we will fill this out if the unit can be found
                //check to see if we need to manually remap the types.
                if (UnitRemappingTable.ContainsKey(message.getRegister()))
                {
                    // ReMapUnit overwrites unitCode in place and returns the same array.
                    unitCode = ReMapUnit(unitCode, message);
                }
                // A code missing from the table, such as 32, falls through to the single-space
                // entry below. Codes 0 and 28 also map to a space, and 255 maps to an empty
                // string.
                UnitLookupTable.TryGetValue(unitCode[0], out unitFormat);
                if (unitFormat != null)
                {
                    // Both formats get the same array instance, so the unit text never differs
                    // between English and metric display for these items.
                    curItem.EnglishFormat = unitFormat;
                    curItem.MetricFormat = unitFormat;
                }
                else
                {
                    //in the event we don't know how to format the units lets just add a space
                    Byte[] defaultEntry = System.Text.Encoding.ASCII.GetBytes(" ");
                    curItem.EnglishFormat = defaultEntry;
                    curItem.MetricFormat = defaultEntry;
                }
                curItem.decimalDigits = decimalDigits[0];
                curItem.displayDigits = displayDigits[0];
                curItem.isMonitor = false;
            }
            else
            {
                curItem.isMonitor = true;
            }
        }

        /// <summary>
        /// Requires 8 bytes; the sign follows hasSign, as in processValue.
        /// </summary>
        private int processMaxResponse(Byte[] data, MemoBusUploadDownloadMessage message, M1000NumericParItem curItem)
        {
            Byte[] byte_data = new Byte[] { data[6], data[7] };
            //base 100 bytes are always big endian so if we are running on an endian computer it must be flipped
            if (BitConverter.IsLittleEndian)
                Array.Reverse(byte_data);
            //some params are a signed value
            int index;
            if (curItem.hasSign == true)
            {
                index = BitConverter.ToInt16(byte_data, 0);
            }
            //otherwise the data must be unsigned
            else
            {
                index = BitConverter.ToUInt16(byte_data, 0);
            }
            return index;
        }

        /// <summary>
        /// Always signed regardless of hasSign, so 0xFFFF returns -1.
        /// </summary>
        private int processMinResponse(Byte[] data, MemoBusUploadDownloadMessage message, M1000NumericParItem curItem)
        {
            Byte[] byte_data = new Byte[] { data[6], data[7] };
            //base 100 bytes are always big endian so if we are running on an endian computer it must be flipped
            if (BitConverter.IsLittleEndian)
                Array.Reverse(byte_data);
            return BitConverter.ToInt16(byte_data, 0);
        }

        /// <summary>
        /// Decodes like processValue, with the sign chosen by hasSign.
        /// </summary>
        private int processInitResponse(Byte[] data, MemoBusUploadDownloadMessage message, M1000NumericParItem curItem)
        {
            Byte[] byte_data = new Byte[] { data[6], data[7] };
            //base 100 bytes are always big endian so if we are running on an endian computer it must be flipped
            if (BitConverter.IsLittleEndian)
                Array.Reverse(byte_data);
            //some params are a signed value
            int index;
            if (curItem.hasSign == true)
            {
                index = BitConverter.ToInt16(byte_data, 0);
            }
            //otherwise the data must be unsigned
            else
            {
                index = BitConverter.ToUInt16(byte_data, 0);
            }
            return index;
        }


        /// <summary>
        /// Returns count bits starting at bit offset of data, using BitArray numbering. Placing
        /// each bit at count-1-x and then reversing cancel out, so result bit x equals input bit
        /// offset+x. Example: offset 2 and count 4 on 0x14 give result bits 0 and 2 set, value 5
        /// after CopyTo.
        /// </summary>
        private BitArray extractBits(Byte[] data, int offset, int count)
        {
            //turn the data into a bit array so we can extract only the bits we want to want
            BitArray holder = new BitArray(data);
            //create a bit array to store the extracted bits
            BitArray extracted = new BitArray(count);
            for (int x = 0; x < count; x++)
            {
                extracted.Set(count - 1 - x, holder.Get(x + offset));
            }
            ReverseBitArray(extracted);
            return extracted;
        }

        /// <summary>
        /// Swaps bits pairwise from both ends inward, in place; an odd-length array keeps its
        /// middle bit where it is.
        /// </summary>
        private void ReverseBitArray(BitArray array)
        {
            for (int i = 0; i < (array.Length / 2); i++)
            {
                bool bit = array[i];
                bool bit1 = array[array.Length - i - 1];
                array[array.Length - i - 1] = bit;
                array[i] = bit1;
            }

        }

        /// <summary>
        /// Writes bits to the console starting at index 0, with a space after every eighth bit.
        /// </summary>
        private void printBitArray(BitArray bits, String description)
        {
            Console.Write(description);
            //print the bits out
            for (int i = 1; i <= bits.Length; i++)
            {
                Console.Write(bits.Get(i - 1) ? "1" : "0");
                Console.Write(i % 8 == 0 ? " " : "");
            }
            Console.WriteLine();
        }


        //some of the units aren't conveted properly, so we can do a remapping on them,
        private Byte[] ReMapUnit(Byte[] unitByte, MemoBusUploadDownloadMessage message)
        {
            // result aliases unitByte, so the caller's array is changed directly.
            Byte[] result = unitByte;
            // processDetail calls this only after ContainsKey succeeds, so the lookup always finds
            // a category here.
            UnitRemappingTable.TryGetValue(message.getRegister(), out UnitRemappingType value);
            switch (value)
            {
                // MSMS2 and CONTRACTMS give code 161, shown as "m/s^2", and FTMIN and CONTRACTFPM
                // give 164, shown as "ft/s^2". Any other mode keeps the code decoded from the
                // drive.
                case UnitRemappingType.TYPE_ACCEL:
                    switch (this.unitMode)
                    {
                        case M1000UnitSelection.MSMS2:
                            result[0] = 161;//0xA1
                            break;
                        case M1000UnitSelection.FTMIN:
                            result[0] = 164;//0xA4
                            break;
                        case M1000UnitSelection.CONTRACTMS:
                            result[0] = 161;//0xA1
                            break;
                        case M1000UnitSelection.CONTRACTFPM:
                            result[0] = 164;//0xA4
                            break;
                        default:
                            break;
                    }
                    break;
                // MSMS2 and CONTRACTMS give 162 ("m/s^3") and FTMIN and CONTRACTFPM give 165
                // ("ft/s^3"). Other modes keep the drive's code.
                case UnitRemappingType.TYPE_JERK:
                    switch (this.unitMode)
                    {
                        case M1000UnitSelection.MSMS2:
                            result[0] = 162;//0xA2
                            break;
                        case M1000UnitSelection.FTMIN:
                            result[0] = 165;//0xA5
                            break;
                        case M1000UnitSelection.CONTRACTMS:
                            result[0] = 162;//0xA2
                            break;
                        case M1000UnitSelection.CONTRACTFPM:
                            result[0] = 165;//0xA5
                            break;
                        default:
                            break;
                    }
                    break;
                // Speed always gets a new code. HZ gives 97 ("Hz"), DEC gives 3 ("%"), RMIN gives
                // 2 ("RPM") and USERUNITS gives 255 (empty text). MS, MSMS2 and CONTRACTMS give 30
                // ("m/s"). FTMIN and every other mode, CONTRACTFPM included, give 31 ("fpm").
                case UnitRemappingType.TYPE_SPEED:
                    switch (this.unitMode)
                    {
                        case M1000UnitSelection.HZ:
                            result[0] = 97;
                            break;
                        case M1000UnitSelection.DEC:
                            result[0] = 3;
                            break;
                        case M1000UnitSelection.RMIN:
                            result[0] = 2;
                            break;
                        case M1000UnitSelection.USERUNITS:
                            result[0] = 255;
                            break;
                        case M1000UnitSelection.MS:
                            result[0] = 30;
                            break;
                        case M1000UnitSelection.MSMS2:
                            result[0] = 30;
                            break;
                        case M1000UnitSelection.FTMIN:
                            result[0] = 31;
                            break;
                        case M1000UnitSelection.CONTRACTMS:
                            result[0] = 30;
                            break;
                        default:
                            result[0] = 31;
                            break;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Adds each unit code and each register exactly once; a repeated key throws during
        /// construction. Codes not listed fall back to a space in processDetail.
        /// </summary>
        private void populateLookUpTable()
        {
            UnitLookupTable.Add(0, System.Text.Encoding.ASCII.GetBytes(" "));
            UnitLookupTable.Add(1, System.Text.Encoding.ASCII.GetBytes("Hz"));
            UnitLookupTable.Add(2, System.Text.Encoding.ASCII.GetBytes("RPM"));
            UnitLookupTable.Add(3, System.Text.Encoding.ASCII.GetBytes("%"));
            UnitLookupTable.Add(4, System.Text.Encoding.ASCII.GetBytes("VAC"));
            UnitLookupTable.Add(5, System.Text.Encoding.ASCII.GetBytes("VDC"));
            UnitLookupTable.Add(6, System.Text.Encoding.ASCII.GetBytes("A"));
            UnitLookupTable.Add(7, System.Text.Encoding.ASCII.GetBytes("sec"));
            UnitLookupTable.Add(8, System.Text.Encoding.ASCII.GetBytes("PPR"));
            UnitLookupTable.Add(9, System.Text.Encoding.ASCII.GetBytes("kW"));
            UnitLookupTable.Add(10, System.Text.Encoding.ASCII.GetBytes("Ohms"));
            UnitLookupTable.Add(11, System.Text.Encoding.ASCII.GetBytes("ms"));
            UnitLookupTable.Add(12, System.Text.Encoding.ASCII.GetBytes("kHz"));
            UnitLookupTable.Add(13, System.Text.Encoding.ASCII.GetBytes("PSI"));
            UnitLookupTable.Add(14, System.Text.Encoding.ASCII.GetBytes("MPM"));
            UnitLookupTable.Add(15, System.Text.Encoding.ASCII.GetBytes("FPM"));
            UnitLookupTable.Add(16, System.Text.Encoding.ASCII.GetBytes("H"));
            UnitLookupTable.Add(17, System.Text.Encoding.ASCII.GetBytes("V"));
            // Entries 18, 26 and 27 are raw byte pairs rather than ASCII-encoded strings.
            UnitLookupTable.Add(18, new Byte[] { 0xB5, 0x73 });
            UnitLookupTable.Add(19, System.Text.Encoding.ASCII.GetBytes("Min"));
            UnitLookupTable.Add(20, System.Text.Encoding.ASCII.GetBytes("Deg"));
            UnitLookupTable.Add(21, System.Text.Encoding.ASCII.GetBytes("W"));
            UnitLookupTable.Add(22, System.Text.Encoding.ASCII.GetBytes("kWH"));
            UnitLookupTable.Add(23, System.Text.Encoding.ASCII.GetBytes("MWH"));
            UnitLookupTable.Add(24, System.Text.Encoding.ASCII.GetBytes("10H"));
            UnitLookupTable.Add(25, System.Text.Encoding.ASCII.GetBytes("mH"));
            UnitLookupTable.Add(26, new Byte[] { 0xB5, 0x46 });
            UnitLookupTable.Add(27, new Byte[] { 0xB0, 0x43 });
            UnitLookupTable.Add(28, System.Text.Encoding.ASCII.GetBytes(" "));
            UnitLookupTable.Add(29, System.Text.Encoding.ASCII.GetBytes("HP"));
            UnitLookupTable.Add(30, System.Text.Encoding.ASCII.GetBytes("m/s"));
            UnitLookupTable.Add(31, System.Text.Encoding.ASCII.GetBytes("fpm"));
            UnitLookupTable.Add(33, System.Text.Encoding.ASCII.GetBytes("Hz"));
            UnitLookupTable.Add(34, System.Text.Encoding.ASCII.GetBytes("RPM"));
            UnitLookupTable.Add(35, System.Text.Encoding.ASCII.GetBytes("%"));
            UnitLookupTable.Add(62, System.Text.Encoding.ASCII.GetBytes("m/s"));
            UnitLookupTable.Add(63, System.Text.Encoding.ASCII.GetBytes("fpm"));
            UnitLookupTable.Add(65, System.Text.Encoding.ASCII.GetBytes("Hz"));
            UnitLookupTable.Add(66, System.Text.Encoding.ASCII.GetBytes("RPM"));
            UnitLookupTable.Add(67, System.Text.Encoding.ASCII.GetBytes("%"));
            UnitLookupTable.Add(97, System.Text.Encoding.ASCII.GetBytes("Hz"));
            UnitLookupTable.Add(98, System.Text.Encoding.ASCII.GetBytes("RPM"));
            UnitLookupTable.Add(161, System.Text.Encoding.ASCII.GetBytes("m/s^2"));
            UnitLookupTable.Add(162, System.Text.Encoding.ASCII.GetBytes("m/s^3"));
            UnitLookupTable.Add(164, System.Text.Encoding.ASCII.GetBytes("ft/s^2"));
            UnitLookupTable.Add(165, System.Text.Encoding.ASCII.GetBytes("ft/s^3"));
            UnitLookupTable.Add(255, System.Text.Encoding.ASCII.GetBytes(""));

            // Keys are register numbers as returned by getRegister, each mapped to the category
            // ReMapUnit uses to pick the replacement code. A register not listed keeps the unit
            // code decoded from its descriptor.
            UnitRemappingTable.Add(3101, UnitRemappingType.TYPE_ACCEL);
            UnitRemappingTable.Add(3106, UnitRemappingType.TYPE_ACCEL);
            UnitRemappingTable.Add(16401, UnitRemappingType.TYPE_ACCEL);

            UnitRemappingTable.Add(16406, UnitRemappingType.TYPE_JERK);
            UnitRemappingTable.Add(3205, UnitRemappingType.TYPE_JERK);


            UnitRemappingTable.Add(4104, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(4119, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(4124, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(21105, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(21206, UnitRemappingType.TYPE_SPEED);

            UnitRemappingTable.Add(16304, UnitRemappingType.TYPE_JERK);
            UnitRemappingTable.Add(3102, UnitRemappingType.TYPE_ACCEL);
            UnitRemappingTable.Add(3107, UnitRemappingType.TYPE_ACCEL);
            UnitRemappingTable.Add(16402, UnitRemappingType.TYPE_ACCEL);


            UnitRemappingTable.Add(3201, UnitRemappingType.TYPE_JERK);

            UnitRemappingTable.Add(3111, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(4105, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(4120, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(4125, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(21116, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(21215, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(16305, UnitRemappingType.TYPE_JERK);
            UnitRemappingTable.Add(3103, UnitRemappingType.TYPE_ACCEL);
            UnitRemappingTable.Add(3108, UnitRemappingType.TYPE_ACCEL);
            UnitRemappingTable.Add(16403, UnitRemappingType.TYPE_JERK);


            UnitRemappingTable.Add(3202, UnitRemappingType.TYPE_JERK);

            UnitRemappingTable.Add(4101, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(4106, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(4121, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(4126, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(21191, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(21419, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(21704, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(3104, UnitRemappingType.TYPE_ACCEL);
            UnitRemappingTable.Add(3109, UnitRemappingType.TYPE_ACCEL);
            UnitRemappingTable.Add(16404, UnitRemappingType.TYPE_JERK);


            UnitRemappingTable.Add(3203, UnitRemappingType.TYPE_JERK);

            UnitRemappingTable.Add(4102, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(4107, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(4122, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(21101, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(21203, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(21420, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(21705, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(3105, UnitRemappingType.TYPE_ACCEL);
            UnitRemappingTable.Add(3115, UnitRemappingType.TYPE_ACCEL);
            UnitRemappingTable.Add(16405, UnitRemappingType.TYPE_JERK);


            UnitRemappingTable.Add(3204, UnitRemappingType.TYPE_JERK);

            UnitRemappingTable.Add(4103, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(4108, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(4123, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(21102, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(21204, UnitRemappingType.TYPE_SPEED);



            //manual overrides for unit remapping
            UnitRemappingTable.Add(16302, UnitRemappingType.TYPE_ACCEL);

            UnitRemappingTable.Add(21706, UnitRemappingType.TYPE_SPEED);

            UnitRemappingTable.Add(15125, UnitRemappingType.TYPE_SPEED);
            UnitRemappingTable.Add(16407, UnitRemappingType.TYPE_ACCEL);
            UnitRemappingTable.Add(16408, UnitRemappingType.TYPE_ACCEL);
            UnitRemappingTable.Add(16409, UnitRemappingType.TYPE_JERK);
            UnitRemappingTable.Add(16410, UnitRemappingType.TYPE_JERK);
            UnitRemappingTable.Add(16411, UnitRemappingType.TYPE_JERK);
            UnitRemappingTable.Add(16412, UnitRemappingType.TYPE_JERK);
            UnitRemappingTable.Add(16413, UnitRemappingType.TYPE_ACCEL);
            UnitRemappingTable.Add(16414, UnitRemappingType.TYPE_ACCEL);
            UnitRemappingTable.Add(16415, UnitRemappingType.TYPE_JERK);
            UnitRemappingTable.Add(16416, UnitRemappingType.TYPE_JERK);
            UnitRemappingTable.Add(16417, UnitRemappingType.TYPE_JERK);
            UnitRemappingTable.Add(16418, UnitRemappingType.TYPE_JERK);
            // Adding a register that is already listed, such as 16406, would throw when the
            // factory is built.
            UnitRemappingTable.Add(19610, UnitRemappingType.TYPE_ACCEL);
        }
    }

}
