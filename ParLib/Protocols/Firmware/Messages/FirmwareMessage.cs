/*
 * Holds a message frame, cloned on construction so writing into Data leaves the array passed in
 * unchanged.
 */
namespace ParLib.Protocols.Firmware.Messages {
    public abstract class FirmwareMessage {
        public byte[] Data { get; set; }

        public FirmwareMessage()
            : this(null) {
        }

        public FirmwareMessage(byte[] data) {
            Data = (data != null) ? (byte[])data.Clone() : null;
        }
    }
}
