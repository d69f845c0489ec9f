/*
 * Turns bytes and responses read from a drive into library objects. The ParseDrive overloads read
 * a drive's identifier text and version, map the identifier prefix to a drive class and derive its
 * control mode or release version. Build reads a 4-byte record header and hands the body to the
 * parser whose TYPEID matches the type byte. The instance methods fill M1000 items from MemoBus
 * responses through the response factory and collect list positions from a parameter iterator, so
 * they need the constructor taking that factory. Most multi-byte fields arrive most significant
 * byte first and are reversed before BitConverter reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using ParLib.Drives;
using ParLib.Items;
using ParLib.Protocols.Firmware.Messages;
using ParLib.Protocols.UploadDownload;
using ParLib.Workers;

namespace ParLib.Items {
    public class ParItemFactory {
        private Drive _drive;
        /// <summary>
        /// Set only by the response-factory constructor; UpdateNumericParItem and UpdateListParItem
        /// call through it, so an instance built from a Drive throws NullReferenceException there.
        /// </summary>
        private M1000ResponseFactory _responseFactory;


        public ParItemFactory(Drive drive) { _drive = drive; }
		public ParItemFactory(M1000ResponseFactory responseFactory) { _responseFactory = responseFactory; }

        /// <summary>
        /// Maps an identifier by prefix: "A481" and "A500" give Hpv900S2 (so "A4810" matches
        /// "A481"), "A428", "A411" and "A412" give Hpv600, "A295" gives Hpv900S1, and "A441" to
        /// "A443" give Quattro. Any other text returns null with no name set; a null string throws.
        /// </summary>
        public static Drive ParseDrive(string driveStr) {
            Drive drive = null;

		    if (driveStr.StartsWith("A481")) {
                drive = new Hpv900S2();
            }
            else if (driveStr.StartsWith("A428") || driveStr.StartsWith("A411") || driveStr.StartsWith("A412")) {
                drive = new Hpv600();
            }
            else if (driveStr.StartsWith("A295")) {
                drive = new Hpv900S1();
            }
            else if (driveStr.StartsWith("A443") || driveStr.StartsWith("A442") || driveStr.StartsWith("A441")) {
                drive = new Quattro();
            }
            else if (driveStr.StartsWith("A500")) {
                drive = new Hpv900S2();
            } 

            if (drive != null) {
                drive.Name = driveStr;
            }

            return drive;
        }

        /// <summary>
        /// Needs 12 readable bytes starting at offset; the data.Length checks throw
        /// InvalidDataException for arrays shorter than 4 or 12.
        /// </summary>
        public static Drive ParseDrive(byte[] data, int offset) {
            Drive drive = null;

            if (data.Length < 4) {
                throw new InvalidDataException("Drive string does not exist");
            }

            if (data.Length < 12) {
                throw new InvalidDataException("Version does not exist");
            }
            StringBuilder sbDrive = new StringBuilder();
            StringBuilder sbVersion = new StringBuilder();
            int indexBeginEla = 0;
            bool isAl4810FullRelease  = false;
            // Collects identifier characters; indexBeginEla ends as the index where the version
            // begins. A dash is counted before the break, so it lands in neither string:
            // "A428-0312345" gives "A428" and "0312345". With no dash and no "A4810" match, all 12
            // bytes become the identifier and the version is empty.
            for (int i = 0; i < 12; ++i)
            {
                indexBeginEla++;
                // if its dash its a dash, indicating full release version
                if (data[offset + i] == 0x02D)
                {
                    break;
                }
                // for reference AL4810 is only part number on both seiran and elara FIRM version command response. 
                if (sbDrive.ToString().Equals("A4810"))
                {
                    // The name check runs before the current byte is appended, so it fires once
                    // five characters are collected; undoing this count makes the version start
                    // right after them. A dash following those five is caught first and leaves the
                    // flag false.
                    indexBeginEla--;
                    isAl4810FullRelease = true;
                    break;
                }
                // Bytes above 0x7F decode as '?' under ASCII.
                sbDrive.Append(Encoding.ASCII.GetString(new byte[] { data[offset + i] }));
            }

            for (int i = indexBeginEla; i < 12; ++i)
            {
                indexBeginEla++;

                sbVersion.Append(Encoding.ASCII.GetString(new byte[] { data[offset + i] }));
            }

            // An unrecognised identifier returns null here and the version is discarded.
            drive = ParseDrive(sbDrive.ToString());

            if (drive != null) {
                drive.Version = sbVersion.ToString();

                if (drive is Quattro) {
                    // Needs a version of at least two characters; a shorter one throws
                    // ArgumentOutOfRangeException.
                    string twoChar = drive.Version.Substring(0, 2);
                    ((Quattro)drive).ControlMode = ParseQuattroControlMode(twoChar);
                }
                else if (drive is Hpv900S2)
                {
                    // Example: after an "A4810" stop, a version starting with 7 gives release
                    // "07"; otherwise the first two version characters are used as they stand.
                    if (isAl4810FullRelease)
                    {
                        ((Hpv900S2)drive).IncludesFullVersion = true;
                        ((Hpv900S2)drive).ReleaseVersion = "0" + drive.Version.Substring(0, 1);
                    }
                    else
                    {
                        ((Hpv900S2)drive).IncludesFullVersion = false;
                        ((Hpv900S2)drive).ReleaseVersion = drive.Version.Substring(0, 2);

                    }
                }
                else if (drive is Hpv900S1) {
                    ((Hpv900S1)drive).ControlMode = ParseHpv900S1ControlMode(drive.Version);
                }
                else if (drive is Hpv600) {
                    ((Hpv600)drive).ControlMode = ParseHpv600ControlMode(drive.Version);
                }
            }

            return drive;
        }

        /// <summary>
        /// Compares case-insensitively, so "dk" gives DK; any unmatched code falls back to AT, and
        /// a null string throws.
        /// </summary>
        public static Quattro.ControlModeType ParseQuattroControlMode(string controlModeString) {
            Quattro.ControlModeType t;
            if (controlModeString.Equals("AT", StringComparison.OrdinalIgnoreCase)) {
                t = Quattro.ControlModeType.AT;
            }
            else if (controlModeString.Equals("AU", StringComparison.OrdinalIgnoreCase)) {
                t = Quattro.ControlModeType.AU;
            }
            else if (controlModeString.Equals("DK", StringComparison.OrdinalIgnoreCase)) {
                t = Quattro.ControlModeType.DK;
            }
            else if (controlModeString.Equals("DS", StringComparison.OrdinalIgnoreCase)) {
                t = Quattro.ControlModeType.DS;
            }
            else if (controlModeString.Equals("DT", StringComparison.OrdinalIgnoreCase)) {
                t = Quattro.ControlModeType.DT;
            }
            else if (controlModeString.Equals("DU", StringComparison.OrdinalIgnoreCase)) {
                t = Quattro.ControlModeType.DU;
            }
            else if (controlModeString.Equals("PU", StringComparison.OrdinalIgnoreCase)) {
                t = Quattro.ControlModeType.PU;
            }
            else {
                t = Quattro.ControlModeType.AT;
            }

            return t;
        }

        /// <summary>
        /// Only a version beginning with "03" selects PM; every other version, including an empty
        /// one, selects Induction.
        /// </summary>
        public static Hpv900S1.ControlModeType ParseHpv900S1ControlMode(string controlModeString) {
            Hpv900S1.ControlModeType t;
            if (controlModeString.StartsWith("03")) {
                t = Hpv900S1.ControlModeType.PM;
            }
            else {
                t = Hpv900S1.ControlModeType.Induction;
            }

            return t;
        }

        /// <summary>
        /// Same rule as the Hpv900S1 parser: an "03" prefix gives PM, anything else Induction.
        /// </summary>
        public static Hpv600.ControlModeType ParseHpv600ControlMode(string controlModeString) {
            Hpv600.ControlModeType t;
            if (controlModeString.StartsWith("03")) {
                t = Hpv600.ControlModeType.PM;
            }
            else {
                t = Hpv600.ControlModeType.Induction;
            }

            return t;
        }

        /// <summary>
        /// Reads fixed fields of the message data: identifier from bytes 2 to 5 and version from
        /// bytes 8 to 13, skipping bytes 0–1 and 6–7. Unlike the byte-array overload it sets no
        /// control mode or release version.
        /// </summary>
        public static Drive ParseDrive(VersionMessage msg) {
            Drive drive = null;

            byte[] data = msg.Data;

            // The identifier needs 6 bytes and the version 14, checked separately so the exception
            // text tells which part is absent.
            if (data == null || data.Length < 6) {
                throw new InvalidDataException("Drive string does not exist");
            }

            string driveString = Encoding.ASCII.GetString(data, 2, 4);
 

            if (data.Length < 14) {
                throw new InvalidDataException("Version does not exist");
            }

            string version = Encoding.ASCII.GetString(data, 8, 6);

            drive = ParseDrive(driveString);

            if (drive != null) {
                drive.Version = version;
            }

            return drive;
        }

        /// <summary>
        /// Reads a record whose first four bytes are menu, submenu, item and type numbers; the type
        /// byte picks a parser by TYPEID (48 numeric, 49 logic, 50 list, 51 logic-conf, 52
        /// logic-func), which reads the body from offset + 4.
        /// </summary>
        public static ParItem Build(Drive drive, byte[] buffer, int offset) {
            ParItem item = null;
            // Fewer than four bytes after offset, an unknown type byte, or a body shorter than the
            // type's LENGTH all return null.
            if (buffer.Length - offset < 4) {
                return item;
            }

            int subType = buffer[offset + 3];
            switch (subType) {
                case NumericParItem.TYPEID:  
                    item = ParseNumericParItem(buffer, offset + 4);
                    break;
                case ListParItem.TYPEID:
                    item = ParseListParItem(drive, buffer, offset + 4);
                    break;
                case LogicParItem.TYPEID:
                    item = ParseLogicParItem(buffer, offset + 4);
                    break;
                case LogicConfParItem.TYPEID:
                    item = ParseLogicConfParItem(buffer, offset + 4);
                    break;
                case LogicFuncParItem.TYPEID:
                    item = ParseLogicFuncParItem(buffer, offset + 4);
                    break;
                default:
                    // invalid!
                    return item;
            }

            // A type parser returns null for a short body.
            if (item == null) {
                return item;
            }
            // Header numbers are copied only after a parser succeeds, since the parsers create the
            // item.
            item.MenuNo = buffer[offset];
            item.SubMenuNo = buffer[offset+1];
            item.ItemNo = buffer[offset+2];
            item.TypeNo = buffer[offset+3];

            return item;
        }

        // cleanMenuSuffix takes in the name of the string and removes the last two digits if the 
        // last two characters are A1/A2/A3/A4/A5/A6/U1.
        // this is in response to Unified Gen 2 Drivers outputting the alter menu number and the 
        // undo menu number as part of the name 
        private static string cleanMenuSuffix(string name)
        {
            if (name == null || name.Length < 2)
            {
                return name;
            }
            string lastChars = name.Substring(name.Length - 2);
            // The match is case-sensitive and checks only the last two characters, so endings such
            // as "A7" or "a1" stay.
            if (lastChars == "A1" || lastChars == "A2" || lastChars == "A3" || lastChars == "A4" || lastChars == "A5" || lastChars == "A6" || lastChars == "U1")
            {
                name = name.Substring(0, name.Length - 2);
            }
            return name;
        }


        /// <summary>
        /// Needs NumericParItem.LENGTH (66) bytes from offset, else returns null. The four-byte
        /// buffer is reused for the value and all four limits; each copy fills all four bytes, so
        /// nothing carries over between fields.
        /// </summary>
        public static NumericParItem ParseNumericParItem(byte[] buffer, int offset) {
            NumericParItem item = null;
            byte[] valueBytes = new byte[4];

            int length = NumericParItem.LENGTH;
            if (buffer.Length - offset < length) {
                return item;
            }

            item = new NumericParItem();
            Array.Copy(buffer, offset, valueBytes, 0, NumericParItem.LENGTH_VALUE);
            // Bytes 00 00 04 D2 reverse to D2 04 00 00, which BitConverter reads as 1234 on a
            // little-endian machine.
            Array.Reverse(valueBytes);
            item.Value = BitConverter.ToInt32(valueBytes, 0);

            byte[] nameBytes = new byte[NumericParItem.LENGTH_NAME];
            Array.Copy(buffer, offset + NumericParItem.OFFSET_NAME, nameBytes, 0, NumericParItem.LENGTH_NAME);
            item.Name = Encoding.ASCII.GetString(nameBytes);
            // Removes NUL bytes anywhere in the name, not just trailing padding, before the suffix
            // is cleaned.
            item.Name = item.Name.Replace("\0", String.Empty);
            item.Name = cleanMenuSuffix(item.Name);
            
            // Format bytes are kept raw because Convert and ParseUnitString read their marker
            // bytes later.
            item.EnglishFormat = new byte[NumericParItem.LENGTH_ENGLISH_FORMAT];
            Array.Copy(buffer, offset + NumericParItem.OFFSET_ENGLISH_FORMAT, item.EnglishFormat, 0, item.EnglishFormat.Length);

            item.MetricFormat = new byte[NumericParItem.LENGTH_METRIC_FORMAT];
            Array.Copy(buffer, offset + NumericParItem.OFFSET_METRIC_FORMAT, item.MetricFormat, 0, item.MetricFormat.Length);

            Array.Copy(buffer, offset + NumericParItem.OFFSET_ENGLISH_MAX, valueBytes, 0, NumericParItem.LENGTH_ENGLISH_MAX);
            Array.Reverse(valueBytes);
            item.EnglishMax = BitConverter.ToInt32(valueBytes, 0);

            Array.Copy(buffer, offset + NumericParItem.OFFSET_METRIC_MAX, valueBytes, 0, NumericParItem.LENGTH_METRIC_MAX);
            Array.Reverse(valueBytes);
            item.MetricMax = BitConverter.ToInt32(valueBytes, 0);

            Array.Copy(buffer, offset + NumericParItem.OFFSET_ENGLISH_MIN, valueBytes, 0, NumericParItem.LENGTH_ENGLISH_MIN);
            Array.Reverse(valueBytes);
            item.EnglishMin = BitConverter.ToInt32(valueBytes, 0);

            Array.Copy(buffer, offset + NumericParItem.OFFSET_METRIC_MIN, valueBytes, 0, NumericParItem.LENGTH_METRIC_MIN);
            Array.Reverse(valueBytes);
            item.MetricMin = BitConverter.ToInt32(valueBytes, 0);

            
            return item;
        }

        /// <summary>
        /// Reads the 22-byte header, works out how many positions follow, then lets
        /// AppendListPositions read them; a buffer shorter than the header returns null.
        /// </summary>
        public static ListParItem ParseListParItem(Drive drive, byte[] buffer, int offset) {
            ListParItem item = null;
            byte[] valueBytes = new byte[4];

            int value = 0;
            if (buffer.Length - offset < ListParItem.LENGTH) {
				return item;
			}

            item = new ListParItem();
            Array.Copy(buffer, offset, valueBytes, 0, ListParItem.LENGTH_VALUE);
            Array.Reverse(valueBytes);
            item.Value = BitConverter.ToInt32(valueBytes, 0);

            byte[] nameBytes = new byte[ListParItem.LENGTH_NAME];
            Array.Copy(buffer, offset + ListParItem.OFFSET_NAME, nameBytes, 0, ListParItem.LENGTH_NAME);
            item.Name = Encoding.ASCII.GetString(nameBytes);
            item.Name = item.Name.Replace("\0", String.Empty);

            // Hpv900S2 drives store a one-byte count at 5 and a part byte at 4; the part byte
            // decides how the count is limited.
            if (drive is Hpv900S2)
            {
                value = buffer[offset + ListParItem.OFFSET_COUNT_ALTAVIA];
                int part = buffer[offset + ListParItem.OFFSET_PART_ALTAVIA];

                switch(part)
                {
                    case 0:  //0:87-10MLL?
                        // Part 0 caps the count at 4 and maps 0 to 4, so 0 → 4, 3 → 3, 9 → 4.
                        if (value > 4)
                        {
                            value = 4;
                        }
                        else
                        {
                            value = (value % 4) == 0 ? 4 : (value % 4);
                        }
                        break;
                    case 1: //1:87-10MUL
                        // Part 1 always uses four positions regardless of the count byte.
                        value = 4;
                        break;
                    case 2:
                        // Part 2 wraps the count into 1..4: 6 → 2, 8 → 4, 0 → 4.
                        value = (value % 4) == 0 ? 4 : (value % 4);
                        break;
                    // Any other part keeps the raw count byte, 0 to 255.
                    default:
                        break;
                }
                
            }
            else
            {
                // Other drives, and a null drive, store a signed big-endian two-byte count at 4; a
                // negative count yields no positions.
                byte[] countBytes = new byte[ListParItem.LENGTH_COUNT];
                Array.Copy(buffer, offset + ListParItem.OFFSET_COUNT, countBytes, 0, ListParItem.LENGTH_COUNT);
                Array.Reverse(countBytes);
                value = BitConverter.ToInt16(countBytes, 0);
            }


            AppendListPositions(item, buffer, offset, value);

			return item;
        }

        /// <summary>
        /// Appends to the item's existing Positions without clearing them. Position i is read at
        /// offset + 22 + 18 × i, and reading stops at the first position that does not fit: with
        /// offset 0, a 70-byte buffer and count 3, positions at 22 and 40 are read and the one at
        /// 58 is dropped because only 12 bytes remain.
        /// </summary>
        public static void AppendListPositions(ListParItem item, byte[] buffer, int offset, int count) {
            if (buffer.Length - offset < ListParItem.LENGTH) {
                return;
            }

            byte[] valueBytes = new byte[2];
            for (int i = 0; i < count; ++i) {
                ListParItem.Position position = new ListParItem.Position();
                int ofs = offset + ListParItem.LENGTH + ListParItem.Position.LENGTH * i;
                if (buffer.Length - ofs < ListParItem.Position.LENGTH) {
                    break;
                }

                byte[] nameBytes = new byte[ListParItem.Position.LENGTH_NAME];
                Array.Copy(buffer, ofs, nameBytes, 0, ListParItem.Position.LENGTH_NAME);
                position.Name = Encoding.ASCII.GetString(nameBytes);
                // The first two characters of each 16-byte name are dropped before NUL bytes are
                // removed.
                position.Name = position.Name.Substring(2);
                position.Name = position.Name.Replace("\0", String.Empty);

                Array.Copy(buffer, ofs + ListParItem.Position.OFFSET_VALUE, valueBytes, 0, ListParItem.Position.LENGTH_VALUE);
                Array.Reverse(valueBytes);
                // The value is a signed big-endian 16-bit number, so bytes FF FE read as −2.
                position.Value = BitConverter.ToInt16(valueBytes, 0);

                item.Positions.Add(position);
            }
        }

        /// <summary>
        /// Needs LogicParItem.LENGTH (36) bytes from offset, else returns null.
        /// </summary>
        public static LogicParItem ParseLogicParItem(byte[] buffer, int offset) {
            LogicParItem item = null;
            if (buffer.Length - offset < LogicParItem.LENGTH) {
				return item;
			}

            item = new LogicParItem();
            // Reads the value in the machine's byte order, with no reversal, unlike the other
            // record parsers.
            item.Value = BitConverter.ToInt32(buffer, offset);

            byte[] nameBytes = new byte[LogicParItem.LENGTH_NAME];
            Array.Copy(buffer, offset + LogicParItem.OFFSET_NAME, nameBytes, 0, LogicParItem.LENGTH_NAME);
            item.Name = Encoding.ASCII.GetString(nameBytes);
            item.Name = item.Name.Replace("\0", String.Empty);
            // Stores the 14 format bytes as hex pairs joined by dashes, such as "01-0A-FF" for
            // three bytes.
            item.Format = BitConverter.ToString(buffer, offset + LogicParItem.OFFSET_FORMAT,  LogicParItem.LENGTH_FORMAT);

            return item;
        }

        /// <summary>
        /// Reads a 20-byte record, a big-endian value at 0 and a 16-byte name at 4; shorter input
        /// returns null.
        /// </summary>
        public static LogicConfParItem ParseLogicConfParItem(byte[] buffer, int offset)
        {
            LogicConfParItem item = null;
            byte[] valueBytes = new byte[4];

            if (buffer.Length - offset < LogicConfParItem.LENGTH) {
                return item;
            }

            item = new LogicConfParItem();
            Array.Copy(buffer, offset, valueBytes, 0, LogicConfParItem.LENGTH_VALUE);
            Array.Reverse(valueBytes);
            item.Value = BitConverter.ToInt32(valueBytes, 0);

            byte[] nameBytes = new byte[LogicConfParItem.LENGTH_NAME];
            Array.Copy(buffer, offset + LogicConfParItem.OFFSET_NAME, nameBytes, 0, LogicConfParItem.LENGTH_NAME);
            item.Name = Encoding.ASCII.GetString(nameBytes);
            item.Name = item.Name.Replace("\0", String.Empty);

            return item;
        }

        /// <summary>
        /// Same layout and checks as the logic-configuration parser, producing a LogicFuncParItem.
        /// </summary>
        public static LogicFuncParItem ParseLogicFuncParItem(byte[] buffer, int offset) {
            LogicFuncParItem item = null;
            byte[] valueBytes = new byte[4];

            if (buffer.Length - offset < LogicFuncParItem.LENGTH) {
				return item;
			}

            item = new LogicFuncParItem();
            Array.Copy(buffer, offset, valueBytes, 0, LogicFuncParItem.LENGTH_VALUE);
            Array.Reverse(valueBytes);
            item.Value = BitConverter.ToInt32(valueBytes, 0);

            byte[] nameBytes = new byte[LogicFuncParItem.LENGTH_NAME];
            Array.Copy(buffer, offset + LogicFuncParItem.OFFSET_NAME, nameBytes, 0, LogicFuncParItem.LENGTH_NAME);
            item.Name = Encoding.ASCII.GetString(nameBytes);
            item.Name = item.Name.Replace("\0", String.Empty);

            return item;
        }




        /// <summary>
        /// Writes one field of item chosen by the message's type: max and min responses go into
        /// EnglishMax and EnglishMin, value and default responses into Value and DefaultValue, and
        /// a detail response is passed with item to processDetail, whose result is not stored. Any
        /// other message type leaves item unchanged.
        /// </summary>
        public void UpdateNumericParItem(byte[] data, Protocols.UploadDownload.Messages.MemoBus.MemoBusUploadDownloadMessage message, M1000NumericParItem item){
            if (message is Protocols.UploadDownload.Messages.MemoBus.ReadMaxParam)
            {
                item.EnglishMax = _responseFactory.processInt(data, message, item);
                return;
            }
            else if (message is Protocols.UploadDownload.Messages.MemoBus.ReadMinParam)
            {
                item.EnglishMin = _responseFactory.processInt(data, message, item);
                return;
            }
            else if (message is Protocols.UploadDownload.Messages.MemoBus.ReadDetailParam)
            {
                _responseFactory.processDetail(data, message, item);
                return;
            }
            else if (message is Protocols.UploadDownload.Messages.MemoBus.ReadValueParam)
            {
                item.Value = _responseFactory.processValue(data, message, item);
                return;
            }
            else if (message is Protocols.UploadDownload.Messages.MemoBus.ReadDefaultParam)
            {
                item.DefaultValue = _responseFactory.processDefault(data, message, item);
                return;
            }

        }

        public void UpdateListParItem(byte[] data, Protocols.UploadDownload.Messages.MemoBus.MemoBusUploadDownloadMessage message, ListParItem item, Protocols.UploadDownload.Messages.MemoBus.ParamIterator iter, bool CheckControlMode, ControlMode cm, bool skipSettingSttTable)
        {
            
            // Positions are replaced with a fresh list from the iterator on every call, whatever
            // the message type, and before processListValue receives item.
            item.Positions = UpdateListPositions(iter, CheckControlMode, cm, skipSettingSttTable);

            if (message is Protocols.UploadDownload.Messages.MemoBus.ReadValueParam)
            {
                item.Value = _responseFactory.processListValue(data, message, item);
            }
            // A default response sets DefaultValue only on M1000ListParItem instances; a plain
            // ListParItem ignores it.
            if (message is Protocols.UploadDownload.Messages.MemoBus.ReadDefaultParam)
            {
                var m1000Item = item as M1000ListParItem;
                if (m1000Item != null)
                {
                    m1000Item.DefaultValue = _responseFactory.processListDefault(data, message);
                }
                return;
            }
        }


        /// <summary>
        /// Copies the iterator's current table text and value into a new position.
        /// </summary>
        private void addPositionToList(List<ListParItem.Position> list, Protocols.UploadDownload.Messages.MemoBus.ParamIterator iter)
        {
            ListParItem.Position position = new ListParItem.Position();
            position.Name = iter.getCurrentSTTText();
            position.Value = iter.getCurrentSTTValue();
            list.Add(position);
        }

        
        /// <summary>
        /// Builds positions from the iterator's current entry and each later one, calling
        /// setSTTTable first unless skipSettingSttTable is set. Each entry must pass the
        /// firmware-version check, and the control-mode check only when CheckControlMode is true.
        /// The current entry is tested before the first sttNext, so the entry current on entry is
        /// the first one considered. The result may be empty.
        /// </summary>
        public List<ListParItem.Position> UpdateListPositions(Protocols.UploadDownload.Messages.MemoBus.ParamIterator iter, bool CheckControlMode, ControlMode cm, bool skipSettingSttTable)
        {

            var toReturn = new List<ListParItem.Position>();
            if(!skipSettingSttTable)
            {
                iter.setSTTTable();
            }
            if ((!CheckControlMode || (iter.isSttValidControlMode(cm))) && (iter.isSttValidFirmwareVersion()))
            {
                addPositionToList(toReturn, iter);
            }

            while (iter.listHasNext())
            {
                iter.sttNext();
                if ((!CheckControlMode || (iter.isSttValidControlMode(cm))) && (iter.isSttValidFirmwareVersion()))
                {
                    addPositionToList(toReturn, iter);
                }
            }

            return toReturn;

        }


        public static ParItem BuildM1000(byte[] data, Protocols.UploadDownload.Messages.MemoBus.MemoBusUploadDownloadMessage message)
        {
            
            // Returns a new M1000NumericParItem with default field values; data and message are
            // not read.
            return new M1000NumericParItem ();
            

        }


    }
}
