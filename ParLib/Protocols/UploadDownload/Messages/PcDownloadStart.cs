namespace ParLib.Protocols.UploadDownload.Messages {
    /// <summary>
    /// Starts a download; the drive's reply carries its 12-byte id as payload.
    /// </summary>
    public class PcDownloadStart : UploadDownloadMessage {
        public const byte ID = 0x02;

        public static readonly byte[] DefaultData = Frame(ID);

        public PcDownloadStart()
            : base(PcDownloadStart.DefaultData) {
        }

        public PcDownloadStart(byte[] data)
            : base(data) {
        }
    }
}
