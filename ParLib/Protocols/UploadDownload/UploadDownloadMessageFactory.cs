using ParLib.Protocols.UploadDownload.Messages;

namespace ParLib.Protocols.UploadDownload {
    public class UploadDownloadMessageFactory {

        /// <summary>
        /// Builds the message of the frame's id (Data[1]); a reply has the class of the request it
        /// answers. An unknown id gives null.
        /// </summary>
        public static UploadDownloadMessage Build(byte[] buffer) {
            switch (buffer[1]) {
                case PcHandshake.ID: return new PcHandshake(buffer);
                case PcDownloadStart.ID: return new PcDownloadStart(buffer);
                case PcNextItemSend.ID: return new PcNextItemSend(buffer);
                case PcNextItemResend.ID: return new PcNextItemResend(buffer);
                case PcDownloadContinue.ID: return new PcDownloadContinue(buffer);
                case PcStoreItem.ID: return new PcStoreItem(buffer);
                case PcSaveToFlash.ID: return new PcSaveToFlash(buffer);
                case DriveHandshake.ID: return new DriveHandshake(buffer);
                case DriveFaultNoNextItem.ID: return new DriveFaultNoNextItem(buffer);
            }
            return null;
        }
    }
}
