using System;
using System.IO;

namespace Syrenor.Helpers
{
	internal static class StreamHelper
	{
		/// <summary>
		/// Copies all of src from its start into dest from dest's start, restores src's position
		/// and leaves dest rewound.
		/// </summary>
		public static void CloneStream(Stream src, Stream dest)
		{
			var buffer = new byte[1024 * 1024];

			// Both streams are locked, dest before src, for the whole copy.
			lock (dest)
			{
				// dest is overwritten from offset 0 but not truncated, so bytes beyond src's
				// length stay in a longer dest.
				dest.Seek(0, SeekOrigin.Begin);
				lock (src)
				{
					long pos = src.Position;
					src.Seek(0, SeekOrigin.Begin);
					int read = 0;
					while ((read = src.Read(buffer, 0, buffer.Length)) > 0)
					{
						dest.Write(buffer, 0, read);
					}

					src.Seek(pos, SeekOrigin.Begin);
				}

				dest.Seek(0, SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// Copies srcLength bytes at srcPos to destPos inside one stream in chunks of up to 1 MB.
		/// When autoResize is set, the stream is grown first if the destination runs past its end.
		/// </summary>
		public static void MoveData(Stream stream, long srcPos, long srcLength, long destPos, long destLength, bool autoResize)
		{
			if (srcLength < 0)
			{ throw new ArgumentOutOfRangeException("Source and destination length must larger than zero."); }

			// Both lengths must be equal, and a zero length copies nothing.
			if (srcLength != destLength)
			{ throw new ArgumentOutOfRangeException("Source and destination are different."); }

			if (srcPos + srcLength > stream.Length)
			{ throw new ArgumentOutOfRangeException("Source is out of stream range."); }

			if (destPos + destLength > stream.Length && autoResize)
			{ stream.SetLength(destPos + destLength); }

			else if (destPos + destLength > stream.Length && !autoResize)
			{ throw new ArgumentOutOfRangeException("Destination is out of stream range."); }

			lock (stream)
			{
				byte[] buffer = new byte[1024 * 1024];            /* 1 MB Buffer */

				while (srcLength > 0)
				{
					// Each chunk is the smaller of 1 MB and what remains, so 2.5 MB moves as 1 MB,
					// 1 MB and 0.5 MB.
					int bufferLength = (buffer.Length < srcLength) ? buffer.Length : (int)srcLength;

					// Seeking by the difference from the current position lands exactly on srcPos.
					stream.Seek(srcPos - stream.Position, SeekOrigin.Current);
					stream.Read(buffer, 0, bufferLength);

					srcPos = srcPos + bufferLength;
					srcLength = srcLength - bufferLength;

					stream.Seek(destPos - stream.Position, SeekOrigin.Current);
					stream.Write(buffer, 0, bufferLength);

					destPos = destPos + bufferLength;
					destLength = destLength - bufferLength;
				}
			}
		}
	}
}
