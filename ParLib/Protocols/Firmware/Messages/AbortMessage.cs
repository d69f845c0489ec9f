namespace ParLib.Protocols.Firmware.Messages {
    /// <summary>
    /// Firmware abort command.
    /// </summary>
    public class AbortMessage : FirmwareMessage {
        public const int COMMAND_CHAR = 0x61;
        public const int ID_PC = (0x43 << 8) | 0x41;
        public const int ID_DRIVE = (0x53 << 8) | COMMAND_CHAR;

        /// <summary>
        /// Checksum byte: 0x43 + 0x41 + 0x7C = 0x100.
        /// </summary>
        public static readonly byte[] DefaultData = new byte[] { 0x43, 0x41, 0x7C };

        public AbortMessage()
            : base(AbortMessage.DefaultData) {
        }

        public AbortMessage(byte[] data)
            : base(data) {
        }
    }
}
