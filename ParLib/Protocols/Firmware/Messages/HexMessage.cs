/*
 * Wraps a hex record, identified by a single leading ':' byte.
 */
namespace ParLib.Protocols.Firmware.Messages {
    public class HexMessage : FirmwareMessage {
        public const int ID = ':';

        public HexMessage() : base(null) { }
        public HexMessage(byte[] data) : base(data) { }
    }
}
