/*
 * Builds a request for one of two fixed ranges, appending a two-byte start and a two-byte count to
 * Data; it takes no register argument.
 */
namespace ParLib.Protocols.UploadDownload.Messages.MemoBus
{
	class ReadModified : MemoBusUploadDownloadMessage
	{
		public enum Section { First120, Last30 };

		private static readonly byte[] DefaultData = { 0x01, 0x67, 0x00, 0x63 };

		public ReadModified(Section section)
			: base(DefaultData)
		{
			// Here 0x78 is 120 and 0x1E is 30, and the second range starts at 0x79 (121). Both
			// reply lengths equal 8 plus twice the count: 248 and 68.
			ResponseLength = section == Section.First120 ? 248 : 68;
			byte[] s = section == Section.First120 ? new byte[] { 0x00, 0x01 } : new byte[] { 0x00, 0x79 };
			byte[] n = section == Section.First120 ? new byte[] { 0x00, 0x78 } : new byte[] { 0x00, 0x1E };

			Data = AddByteArrays(Data, s, n);
		}
	}
}
