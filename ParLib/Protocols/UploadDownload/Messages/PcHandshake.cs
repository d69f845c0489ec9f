namespace ParLib.Protocols.UploadDownload.Messages {
    /// <summary>
    /// Opens an exchange with the drive; any reply is enough.
    /// </summary>
    public class PcHandshake : UploadDownloadMessage {
        public const byte ID = 0x01;

        public static readonly byte[] DefaultData = Frame(ID);

        public PcHandshake()
            : base(PcHandshake.DefaultData) {
        }

        public PcHandshake(byte[] data)
            : base(data) {
        }
    }
}
