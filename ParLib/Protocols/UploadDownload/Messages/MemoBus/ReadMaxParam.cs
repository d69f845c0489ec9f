/*
 * Builds a 10-byte-reply request from a fixed header and the register's two low bytes, high byte
 * first, swapped from BitConverter's little-endian order.
 */
using System;
using System.Text;

namespace ParLib.Protocols.UploadDownload.Messages.MemoBus
{
	public class ReadMaxParam : MemoBusUploadDownloadMessage
	{
		private static readonly byte[] DefaultData = { 0x01, 0x67, 0x00, 0x20 };

		public ReadMaxParam(int reg, bool appendCrc = false)
			: base(DefaultData)
		{
			ResponseLength = 10;
			byte[] byteReg = BitConverter.GetBytes(reg);
			byte[] regArray = { byteReg[1], byteReg[0] };

			Data = AddByteArrays(DefaultData, regArray);
			// The count of 1 is set before the CRC is appended.
			if (appendCrc) {
				setN(1);
				appendCRC();
			}
		}
	}
}
