/*
 * Builds a value read for a register: a fixed header plus the register's low 16 bits high byte
 * first, with a 10-byte reply.
 */
using System;
using System.Text;

namespace ParLib.Protocols.UploadDownload.Messages.MemoBus
{
	public class ReadValueParam : MemoBusUploadDownloadMessage
	{
		private static readonly byte[] DefaultData = { 0x01, 0x67, 0x00, 0x03 };

		public ReadValueParam(int register, bool appendCrc = false)
			: base(DefaultData)
		{
			ResponseLength = 10;
			byte[] byteReg = BitConverter.GetBytes(register);
			byte[] regArray = { byteReg[1], byteReg[0] };

			Data = AddByteArrays(DefaultData, regArray);
			if (appendCrc) {
				setN(1);
				appendCRC();
			}
		}

		/// <summary>
		/// Builds the same frame without a CRC, then sets the given count and always appends the
		/// CRC last.
		/// </summary>
		public ReadValueParam (int register, int NumberToRead) : this(register,false) {
			setN(NumberToRead);
			appendCRC();
		}
	}
}
