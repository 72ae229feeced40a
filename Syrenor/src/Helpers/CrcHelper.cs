using System;
using System.IO.Hashing;

namespace Syrenor.Helpers
{
	/// <summary>
	/// CRC-32 (IEEE 802.3) of a byte range, as stored in every space block head.
	/// </summary>
	internal static class CrcHelper
	{
		public static long Crc32(byte[] data, int offset, int count)
		{
			return System.IO.Hashing.Crc32.HashToUInt32(new ReadOnlySpan<byte>(data, offset, count));
		}

		/// <summary>
		/// The 8 bytes of the checksum as a long, the form a block head stores and reads back.
		/// </summary>
		public static byte[] Crc32Bytes(byte[] data, int offset, int count)
		{
			return BitConverter.GetBytes(Crc32(data, offset, count));
		}
	}
}
