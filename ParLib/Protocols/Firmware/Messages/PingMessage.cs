/*
 * Defines the ping command; its default frame starts with ID_PC's two bytes and ends with a
 * checksum byte making the sum 0x100: 0x43 + 0x50 + 0x6D.
 */
namespace ParLib.Protocols.Firmware.Messages {
    public class PingMessage : FirmwareMessage {
        public const int COMMAND_CHAR = 0x70;
        public const int ID_PC = (0x43 << 8) | 0x50;
        public const int ID_DRIVE = (0x53 << 8) | COMMAND_CHAR;

        public static readonly byte[] DefaultData = new byte[] { 0x43, 0x50, 0x6D };

        public PingMessage()
            : base(PingMessage.DefaultData) {
        }

        public PingMessage(byte[] data)
            : base(data) {
        }
    }
}
