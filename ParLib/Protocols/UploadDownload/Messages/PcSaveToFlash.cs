namespace ParLib.Protocols.UploadDownload.Messages {
    /// <summary>
    /// Commits the uploaded values to the drive's flash.
    /// </summary>
    public class PcSaveToFlash : UploadDownloadMessage {
        public const byte ID = 0x07;

        public static readonly byte[] DefaultData = Frame(ID);

        public PcSaveToFlash()
            : base(PcSaveToFlash.DefaultData) {
        }

        public PcSaveToFlash(byte[] data)
            : base(data) {
        }
    }
}
