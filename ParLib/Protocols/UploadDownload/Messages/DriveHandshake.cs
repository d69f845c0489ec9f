/*
 * Represents the drive's acknowledge frame, id 0x81. The parameterless constructor copies the
 * prebuilt empty-payload frame; the other wraps received bytes.
 */
namespace ParLib.Protocols.UploadDownload.Messages {
    /// <summary>
    /// The drive's acknowledge.
    /// </summary>
    public class DriveHandshake : UploadDownloadMessage {
        public const byte ID = 0x81;

        public static readonly byte[] DefaultData = Frame(ID);

        public DriveHandshake()
            : base(DriveHandshake.DefaultData) {
        }

        public DriveHandshake(byte[] data)
            : base(data) {
        }
    }
}
