/*
 * Holds the reset command's identifiers and default frame; FirmwareMessageFactory.Build maps
 * either identifier here, and the frame's bytes 0x43 + 0x52 + 0x6B sum to 0x100.
 */
namespace ParLib.Protocols.Firmware.Messages {
    /// <summary>
    /// Firmware reset command.
    /// </summary>
    public class ResetMessage : FirmwareMessage {
        public const int COMMAND_CHAR = 0x72;
        public const int ID_PC = (0x43 << 8) | 0x52;
        public const int ID_DRIVE = (0x53 << 8) | COMMAND_CHAR;

        public static readonly byte[] DefaultData = new byte[] { 0x43, 0x52, 0x6B };

        public ResetMessage()
            : base(ResetMessage.DefaultData) {
        }

        public ResetMessage(byte[] data)
            : base(data) {
        }
    }
}
