/*
 * Builds a request for one register: a fixed four-byte header, then the register's low 16 bits
 * high byte first, and optionally a count of 1 and a CRC.
 */
using System;

namespace ParLib.Protocols.UploadDownload.Messages.MemoBus
{
	class ReadDecimalPosition : MemoBusUploadDownloadMessage
	{
		private static readonly byte[] DefaultData = { 0x01, 0x67, 0x00, 0x28 };

		public ReadDecimalPosition(int reg, bool appendCrc = false)
			: base(DefaultData)
		{
			ResponseLength = 10;

			// On a little-endian host, reg 0x0123 gives {0x01, 0x23}.
			byte[] byteReg = BitConverter.GetBytes(reg);
			byte[] regArray = { byteReg[1], byteReg[0] };

			Data = AddByteArrays(DefaultData, regArray);

			if (appendCrc) {
				setN(1);
				appendCRC();
			}

		}
	}
}
