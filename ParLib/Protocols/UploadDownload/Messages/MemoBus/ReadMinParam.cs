/*
 * Builds a 10-byte-reply request from its own header and the register's two low bytes, high byte
 * first, with an optional count of 1 and CRC.
 */
using System;
using System.Text;

namespace ParLib.Protocols.UploadDownload.Messages.MemoBus
{
	public class ReadMinParam : MemoBusUploadDownloadMessage
	{
		private static readonly byte[] DefaultData = { 0x01, 0x67, 0x00, 0x21 };

		public ReadMinParam(int reg, bool appendCrc = false)
			: base(DefaultData)
		{
			ResponseLength = 10;
			byte[] byteReg = BitConverter.GetBytes(reg);
			byte[] regArray = { byteReg[1], byteReg[0] };

			Data = AddByteArrays(DefaultData, regArray);
			// The count is set before appendCRC, which is the last step.
			if (appendCrc) {
				setN(1);
				appendCRC();
			}
		}
	}
}
