/*
 * Identifies a received firmware buffer by its leading identifier and wraps a copy of the whole
 * buffer in the matching message class; unrecognised identifiers yield null.
 */
using ParLib.Protocols.Firmware.Messages;

namespace ParLib.Protocols.Firmware {
    public class FirmwareMessageFactory {

        public static FirmwareMessage Build(byte[] buffer) {
            FirmwareMessage msg = null;

            // A single leading HexMessage.ID byte marks a hex record; otherwise the first two
            // bytes form a big-endian 16-bit identifier, e.g. 0x43 0x41 → 0x4341,
            // AbortMessage.ID_PC. That path needs at least two bytes, and the hex check needs one.
            int msgId = buffer[0];
            if (msgId != HexMessage.ID) {
                msgId = (int)(((uint)buffer[0] << 8) | (uint)buffer[1]);
            }

			switch (msgId) {
				case BurnMessage.ID_PC:
				case BurnMessage.ID_DRIVE:
					msg = new BurnMessage(buffer);
					break;
				case CompleteMessage.ID_PC:
				case CompleteMessage.ID_DRIVE:
					msg = new CompleteMessage(buffer);
					break;
				case EraseMessage.ID_PC:
				case EraseMessage.ID_DRIVE:
					msg = new EraseMessage(buffer);
					break;
				case LoadMessage.ID_PC:
				case LoadMessage.ID_DRIVE:
					msg = new LoadMessage(buffer);
					break;
				case PingMessage.ID_PC:
				case PingMessage.ID_DRIVE:
					msg = new PingMessage(buffer);
					break;
				case AbortMessage.ID_PC:
				case AbortMessage.ID_DRIVE:
					msg = new AbortMessage(buffer);
					break;
				case ResetMessage.ID_PC:
				case ResetMessage.ID_DRIVE:
					msg = new ResetMessage(buffer);
					break;
				case VersionMessage.ID_PC:
				case VersionMessage.ID_DRIVE:
					msg = new VersionMessage(buffer);
					break;
				case HexMessage.ID:
					msg = new HexMessage(buffer);
					break;
			}

            return msg;
        }
    }
}
