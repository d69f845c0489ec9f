/*
 * Builds a request from a fixed header and the register's low 16 bits, high byte first, for a
 * 26-byte reply, and also passes the register to setRegister.
 */
using System;
using System.Text;

namespace ParLib.Protocols.UploadDownload.Messages.MemoBus
{
	public class ReadDetailParam : MemoBusUploadDownloadMessage
	{
		private static readonly byte[] DefaultData = { 0x01, 0x67, 0x00, 0x26 };

		public ReadDetailParam(int reg)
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
