/*
 * Defines the burn command with its two identifiers and a three-byte default frame whose bytes sum
 * to 0x100: 0x43 + 0x42 + 0x7B.
 */
namespace ParLib.Protocols.Firmware.Messages {
    public class BurnMessage : FirmwareMessage {
        public const int COMMAND_CHAR = 0x62;
        public const int ID_PC = ('C' << 8) | 'B';
        public const int ID_DRIVE = ('S' << 8) | COMMAND_CHAR;

        public static readonly byte[] DefaultData = new byte[] { 0x43, 0x42, 0x7B };

        public BurnMessage()
            : base(BurnMessage.DefaultData) {
        }

        public BurnMessage(byte[] data)
            : base(data) {
        }
    }
}
