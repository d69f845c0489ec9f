/*
 * Reassembles legacy upload/download frames from a byte stream, one byte per call, with a state
 * machine that walks start byte, id, status, error, two length bytes, payload and checksum. The
 * buffer, running checksum and remaining count persist between calls, so each instance needs one
 * stream's bytes in order. The factory both screens the id early and builds the finished frame.
 */
using System.Collections.Generic;
using ParLib.Protocols.UploadDownload.Messages;

namespace ParLib.Protocols.UploadDownload
{
    /// <summary>
    /// Byte parser of the legacy upload/download protocol (frame layout in UploadDownloadMessage).
    /// </summary>
    public class UploadDownload
    {
        enum State
        {
            MESSAGE_START,
            ID_BYTE,
            STATUS_BYTE,
            ERROR_BYTE,
            SIZE_BYTE1,
            SIZE_BYTE2,
            PAYLOAD,
            CHECKSUM_BYTE
        }

        private State _state;
        private List<byte> _buffer = new List<byte>();
        private byte _checksum;
        private int _bytesRemain;

        /// <summary>
        /// Process one byte of incoming data; returns the message once its frame is whole, else null.
        /// Bytes that start no frame, unknown ids and frames with a bad checksum are dropped.
        /// </summary>
        public UploadDownloadMessage process(byte c)
        {
            _buffer.Add(c);
            _checksum += c;
            switch (_state)
            {
                // Resets buffer and checksum so leftovers from a dropped frame never count; a
                // non-start byte keeps this state and is discarded again on the next call.
                case State.MESSAGE_START:
                    _buffer.Clear();
                    _buffer.Add(c);
                    _checksum = c;
                    if (c == UploadDownloadMessage.START)
                    {
                        _state = State.ID_BYTE;
                    }
                    break;
                case State.ID_BYTE:
                    // An id the factory does not know abandons the frame at once instead of
                    // waiting for its length.
                    _state = UploadDownloadMessageFactory.Build(_buffer.ToArray()) != null ? State.STATUS_BYTE : State.MESSAGE_START;
                    break;
                case State.STATUS_BYTE:
                    _state = State.ERROR_BYTE;
                    break;
                case State.ERROR_BYTE:
                    _state = State.SIZE_BYTE1;
                    break;
                case State.SIZE_BYTE1:
                    _bytesRemain = c << 8;
                    _state = State.SIZE_BYTE2;
                    break;
                case State.SIZE_BYTE2:
                    _bytesRemain |= c;
                    // Length is high byte first: 0x00 then 0x0C gives 12 payload bytes, while 0
                    // goes straight to the checksum.
                    _state = _bytesRemain == 0 ? State.CHECKSUM_BYTE : State.PAYLOAD;
                    break;
                case State.PAYLOAD:
                    if (--_bytesRemain == 0)
                    {
                        _state = State.CHECKSUM_BYTE;
                    }
                    break;
                case State.CHECKSUM_BYTE:
                    _state = State.MESSAGE_START;
                    // The checksum byte is the two's complement of the other bytes' sum, so a
                    // valid frame's 8-bit total here is 0.
                    if (_checksum == 0)
                    {
                        return UploadDownloadMessageFactory.Build(_buffer.ToArray());
                    }
                    break;
            }
            return null;
        }
    }
}
