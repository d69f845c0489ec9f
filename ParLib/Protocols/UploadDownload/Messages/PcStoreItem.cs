namespace ParLib.Protocols.UploadDownload.Messages {
    /// <summary>
    /// Writes one value; the payload is menu, submenu, item, type, then the value as a 32-bit
    /// big-endian int.
    /// </summary>
    public class PcStoreItem : UploadDownloadMessage {
        public const byte ID = 0x06;

        public PcStoreItem(byte[] data)
            : base(data) {
        }

        public PcStoreItem(byte menuNo, byte subMenuNo, byte itemNo, byte typeNo, int value)
            : base(Frame(ID, menuNo, subMenuNo, itemNo, typeNo,
                (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value)) {
        }
    }
}
