namespace ParLib.Protocols.UploadDownload.Messages {
    /// <summary>
    /// Asks for the next parameter; the drive's reply carries one .par record as payload.
    /// </summary>
    public class PcNextItemSend : UploadDownloadMessage {
        public const byte ID = 0x03;

        public static readonly byte[] DefaultData = Frame(ID);

        public PcNextItemSend()
            : base(PcNextItemSend.DefaultData) {
        }

        public PcNextItemSend(byte[] data)
            : base(data) {
        }
    }
}
