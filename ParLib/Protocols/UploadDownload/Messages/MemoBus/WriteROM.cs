/*
 * Fixed request frame; nothing is appended and no reply length is set here.
 */
namespace ParLib.Protocols.UploadDownload.Messages.MemoBus
{
	public class WriteROM : MemoBusUploadDownloadMessage
	{

		private static readonly byte[] DefaultData = { 0x01, 0x10, 0x09, 0x00, 0x00, 0x01, 0x02, 0x00, 0x00 };

		public WriteROM() : base(DefaultData) { }
	}
}
