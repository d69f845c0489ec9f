namespace ParLib.Protocols.UploadDownload.Messages {
    /// <summary>
    /// Asks the drive to send its last reply again.
    /// </summary>
    public class PcNextItemResend : UploadDownloadMessage {
        public const byte ID = 0x04;

        public static readonly byte[] DefaultData = Frame(ID);

        public PcNextItemResend()
            : base(PcNextItemResend.DefaultData) {
        }

        public PcNextItemResend(byte[] data)
            : base(data) {
        }
    }
}
