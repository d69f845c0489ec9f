namespace ParLib.Protocols.UploadDownload.Messages {
    /// <summary>
    /// The drive has no more parameters to send.
    /// </summary>
    public class DriveFaultNoNextItem : UploadDownloadMessage {
        public const byte ID = 0x8F;

        public static readonly byte[] DefaultData = Frame(ID);

        public DriveFaultNoNextItem()
            : base(DriveFaultNoNextItem.DefaultData) {
        }

        public DriveFaultNoNextItem(byte[] data)
            : base(data) {
        }
    }
}
