namespace ParLib.Protocols.Firmware.Messages {
    /// <summary>
    /// Firmware abort command; its PC-side ID and default bytes match ResetMessage.
    /// </summary>
    public class AbortMessage : FirmwareMessage {
        public const int COMMAND_CHAR = 0x61;
        /// <summary>
        /// Same value as ResetMessage.ID_PC, so the factory cannot tell the two apart from the PC
        /// side.
        /// </summary>
        public const int ID_PC = (0x43 << 8) | 0x52;
        public const int ID_DRIVE = (0x53 << 8) | COMMAND_CHAR;

        public static readonly byte[] DefaultData = new byte[] { 0x43, 0x52, 0x6B };

        public AbortMessage()
            : base(AbortMessage.DefaultData) {
        }

        public AbortMessage(byte[] data)
            : base(data) {
        }
    }
}
