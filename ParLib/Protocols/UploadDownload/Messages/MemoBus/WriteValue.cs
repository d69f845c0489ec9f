/*
 * Builds a write frame: a fixed eight-byte header, the register's low 16 bits, then the value
 * added by setValue.
 */
using System;

namespace ParLib.Protocols.UploadDownload.Messages.MemoBus
{
	public class WriteValue : MemoBusUploadDownloadMessage
	{

		private static readonly byte[] DefaultData = { 0x01, 0x67, 0x00, 0x0E, 0x00, 0x01, 0x00, 0x02 };

		public WriteValue(int reg)
			: base(DefaultData)
		{
			ResponseLength = 10;
			byte[] byteReg = BitConverter.GetBytes(reg);
			byte[] regArray = { byteReg[1], byteReg[0] };
			setRegister(reg);
			Data = AddByteArrays(DefaultData, regArray);
		}

		/// <summary>
		/// Each call appends two more bytes, high byte first, so it should run once after
		/// construction; 1000 becomes {0x03, 0xE8} and -1 becomes {0xFF, 0xFF}.
		/// </summary>
		public void setValue(int value)
		{
			byte[] byteValue = BitConverter.GetBytes(value);
			byte[] valueArray = { byteValue[1], byteValue[0] };
			Data = AddByteArrays(Data, valueArray);
		}
	}
}
