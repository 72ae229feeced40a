/*
 * Compresses and restores byte arrays in memory with raw Deflate.
 */
using System.IO;
using System.IO.Compression;

namespace Syrenor.Helpers
{
	/// <summary>
	/// Deflate compression of stored field values.
	/// </summary>
	internal static class CompressionHelper
	{
		public static byte[] Compress(byte[] data)
		{
			using (MemoryStream output = new MemoryStream())
			{
				// The deflate stream is disposed before ToArray because disposing writes its last
				// compressed block, so reading the output inside the using would lose the tail.
				using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress))
				{
					deflate.Write(data, 0, data.Length);
				}
				return output.ToArray();
			}
		}

		public static byte[] Decompress(byte[] data)
		{
			using (MemoryStream output = new MemoryStream())
			{
				// Raw Deflate carries no length header, so the size of the result is known only
				// after the whole input is copied.
				using (DeflateStream inflate = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
				{
					inflate.CopyTo(output);
				}
				return output.ToArray();
			}
		}
	}
}
