/*
 * Defines the load command with its two identifiers and a three-byte default frame whose bytes sum
 * to 0x100: 0x43 + 0x4C + 0x71.
 */
namespace ParLib.Protocols.Firmware.Messages {
    public class LoadMessage : FirmwareMessage {
        public const int COMMAND_CHAR = 0x6C;
        public const int ID_PC = ('C' << 8) | 'L';
        public const int ID_DRIVE = 'S' << 8 | COMMAND_CHAR;

        public static readonly byte[] DefaultData = new byte[] { 0x43, 0x4C, 0x71 };

        public LoadMessage()
            : base(LoadMessage.DefaultData) {
        }

        public LoadMessage(byte[] data)
            : base(data) {
        }
    }
}
