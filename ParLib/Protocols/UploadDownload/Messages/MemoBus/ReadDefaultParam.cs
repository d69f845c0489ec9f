/*
 * Builds a request from its own four-byte header plus the register's low 16 bits, high byte first,
 * with a 10-byte reply and never a count or CRC.
 */
using System;
using System.Text;

namespace ParLib.Protocols.UploadDownload.Messages.MemoBus
{
	public class ReadDefaultParam : MemoBusUploadDownloadMessage
	{
		private static readonly byte[] DefaultData = { 0x01, 0x67, 0x00, 0x22 };

		public ReadDefaultParam(int reg)
			: base(DefaultData)
		{
			ResponseLength = 10;
			byte[] byteReg = BitConverter.GetBytes(reg);
			byte[] regArray = { byteReg[1], byteReg[0] };

			Data = AddByteArrays(DefaultData, regArray);
		}
	}
}
