/*
 * Defines the erase command, whose frame carries a sector byte; setting Sector writes it into the
 * frame and recomputes the trailing checksum, while building from received bytes only reads the
 * sector back.
 */
namespace ParLib.Protocols.Firmware.Messages {
    public class EraseMessage : FirmwareMessage {
        public const int COMMAND_CHAR = 0x65;
        public const int ID_PC = (0x43 << 8) | 0x45;
        public const int ID_DRIVE = (0x53 << 8) | COMMAND_CHAR;

        /// <summary>
        /// The sector byte is at index 2 and the checksum at index 3: 0x43 + 0x45 + 0x00 + 0x78 =
        /// 0x100.
        /// </summary>
        public static readonly byte[] DefaultData = new byte[] { 0x43, 0x45, 0x00, 0x78 };

        public const int OFFSET_SECTOR = 2;

        private byte _Sector;
        public byte Sector {
            get {
                return _Sector;
            }
            set {
                _Sector = value;
                // Data must be at least four bytes long, since the checksum is written at index 3.
                Data[OFFSET_SECTOR] = _Sector;
                updateChecksum();
            }
        }

        public EraseMessage()
            : base(EraseMessage.DefaultData) {
        }

        public EraseMessage(byte[] data)
            : base(data) {
            _Sector = Data[OFFSET_SECTOR];
        }

        public EraseMessage(byte sector)
            : base(DefaultData) {
            // Goes through the setter so the checksum is recomputed; the base constructor cloned
            // DefaultData, so the shared array is untouched.
            Sector = sector;
        }

        protected void updateChecksum() {
            byte cs = 0;
            for (int i = 0; i < DefaultData.Length - 1; ++i) {
                cs += Data[i];
            }
            // Two's complement of the byte sum of indexes 0 to 2, so the four bytes total 0 mod
            // 256; sector 5 gives 0x43 + 0x45 + 0x05 = 0x8D and checksum 0x73.
            cs = (byte)(~cs + 1);
            Data[DefaultData.Length - 1] = cs;
        }
    }
}
