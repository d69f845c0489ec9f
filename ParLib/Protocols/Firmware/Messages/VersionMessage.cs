/*
 * Defines the version request; a received VersionMessage is what ParItemFactory.ParseDrive reads
 * the drive identifier and version from. Default frame bytes 0x43 + 0x56 + 0x67 sum to 0x100.
 */
namespace ParLib.Protocols.Firmware.Messages {
    public class VersionMessage : FirmwareMessage {
        public const int COMMAND_CHAR = 0x76;
        public const int ID_PC = ('C' << 8) | 'V';
        public const int ID_DRIVE = ('S' << 8) | COMMAND_CHAR;

        public static readonly byte[] DefaultData = new byte[] { 0x43, 0x56, 0x67 };

        public VersionMessage()
            : base(VersionMessage.DefaultData) {
        }

        public VersionMessage(byte[] data)
            : base(data) {
        }
    }
}
