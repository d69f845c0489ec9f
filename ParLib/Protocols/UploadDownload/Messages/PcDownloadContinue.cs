namespace ParLib.Protocols.UploadDownload.Messages {
    /// <summary>
    /// Asks for the next part of a list split over frames; the reply carries a list record.
    /// </summary>
    public class PcDownloadContinue : UploadDownloadMessage {
        public const byte ID = 0x05;

        public static readonly byte[] DefaultData = Frame(ID);

        public PcDownloadContinue()
            : base(PcDownloadContinue.DefaultData) {
        }

        public PcDownloadContinue(byte[] data)
            : base(data) {
        }
    }
}
