namespace ParLib.Protocols.UploadDownload.Messages {
    /// <summary>
    /// Base class for every legacy upload/download message. Data holds the whole frame:
    /// 0x02, id, status, error, payload length (2 bytes, high first), payload, and a checksum
    /// byte that makes the 8-bit sum of all bytes 0. The payload starts at Data[6].
    /// </summary>
    public abstract class UploadDownloadMessage {
        public const byte START = 0x02;
        public const int HEADER_SIZE = 6;

        public byte[] Data { get; set; }

        public UploadDownloadMessage(byte[] data) {
            // Clones the input so that shared DefaultData arrays and caller buffers are never
            // changed by setters.
            Data = (data != null) ? (byte[])data.Clone() : null;
        }

        /// <summary>
        /// Builds a whole frame with status and error 0 around the payload.
        /// </summary>
        protected static byte[] Frame(byte id, params byte[] payload) {
            byte[] frame = new byte[HEADER_SIZE + payload.Length + 1];
            frame[0] = START;
            frame[1] = id;
            frame[4] = (byte)(payload.Length >> 8);
            frame[5] = (byte)payload.Length;
            payload.CopyTo(frame, HEADER_SIZE);
            byte cs = 0;
            for (int i = 0; i < frame.Length - 1; ++i) {
                cs += frame[i];
            }
            frame[frame.Length - 1] = (byte)(~cs + 1);
            return frame;
        }
    }
}
