using System;
using System.Linq;

namespace ParLib.Protocols.UploadDownload.Messages.MemoBus
{
	/// <summary>
	/// Base class of the MemoBus requests: address, function and sub-function, register (high
	/// byte first), an optional count and the CRC, low byte first.
	/// </summary>
	public abstract class MemoBusUploadDownloadMessage
	{
		private const int COUNT_OFFSET = 6;

		private bool _hasCount;
		private bool _hasCRC;
		private int _register = -1;

		public byte[] Data { get; set; }

		public int ResponseLength { get; set; }

		protected MemoBusUploadDownloadMessage(byte[] data)
		{
			// Clones the input so that the shared DefaultData arrays are never changed.
			Data = (byte[])data.Clone();
		}

		protected static byte[] AddByteArrays(params byte[][] arrays)
		{
			byte[] result = new byte[arrays.Sum(a => a.Length)];
			int offset = 0;
			foreach (byte[] array in arrays)
			{
				array.CopyTo(result, offset);
				offset += array.Length;
			}
			return result;
		}

		/// <summary>
		/// Sets the count after the register; a count or CRC set before is replaced.
		/// </summary>
		public void setN(int n)
		{
			removeCRC();
			byte[] count = { (byte)(n >> 8), (byte)n };
			if (_hasCount)
			{
				count.CopyTo(Data, COUNT_OFFSET);
			}
			else
			{
				Data = AddByteArrays(Data, count);
				_hasCount = true;
			}
		}

		/// <summary>
		/// Appends the CRC-16 of all bytes before it, replacing a CRC appended before.
		/// </summary>
		public MemoBusUploadDownloadMessage appendCRC()
		{
			removeCRC();
			UInt32 CRC = 0xFFFF;
			foreach (byte b in Data)
			{
				CRC ^= b;
				for (int j = 0; j < 8; j++)
				{
					if ((CRC & 0x0001) == 0x0001) { CRC = ((CRC >> 1) ^ 0xA001); }
					else { CRC >>= 1; }
				}
			}
			Data = AddByteArrays(Data, new byte[] { (byte)CRC, (byte)(CRC >> 8) });
			_hasCRC = true;
			return this;
		}

		private void removeCRC()
		{
			if (_hasCRC)
			{
				Data = Data.Take(Data.Length - 2).ToArray();
				_hasCRC = false;
			}
		}

		public void setRegister(int register)
		{
			_register = register;
		}

		public int getRegister()
		{
			return _register;
		}
	}
}
