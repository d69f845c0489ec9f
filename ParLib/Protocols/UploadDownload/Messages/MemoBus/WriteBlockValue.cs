/*
 * Builds a request from a fixed header and the register's low 16 bits, high byte first, expecting
 * 26 bytes back, and passes the register to setRegister.
 */
using System;
using System.Text;

namespace ParLib.Protocols.UploadDownload.Messages.MemoBus
{
	public class WriteBlockValue : MemoBusUploadDownloadMessage
	{
		private static readonly byte[] DefaultData = { 0x01, 0x67, 0x00, 0x10 };

		public WriteBlockValue(int reg)
			: base(DefaultData)
		{
			ResponseLength = 26;
			byte[] byteReg = BitConverter.GetBytes(reg);
			byte[] regArray = { byteReg[1], byteReg[0] };
			setRegister(reg);
			Data = AddByteArrays(DefaultData, regArray);
		}
	}
}
