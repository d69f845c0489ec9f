/*
 * Defines the complete command; the default frame's first two bytes are ID_PC's high and low
 * bytes, and its last byte makes the sum 0x100: 0x43 + 0x55 + 0x68.
 */
namespace ParLib.Protocols.Firmware.Messages {
    public class CompleteMessage : FirmwareMessage {
        public const int COMMAND_CHAR = 0x75;
        public const int ID_PC = (0x43 << 8) | 0x55;
        public const int ID_DRIVE = (0x53 << 8) | COMMAND_CHAR;

        public static readonly byte[] DefaultData = new byte[] { 0x43, 0x55, 0x68 };

        public CompleteMessage()
            : base(CompleteMessage.DefaultData) {
        }

        public CompleteMessage(byte[] data)
            : base(data) {
        }
    }
}
