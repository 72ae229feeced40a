/*
 * Guesses the text encoding of a byte sample by passing a signed-byte copy to a shared
 * IdentifyEncoding instance. The name it returns is resolved through Encoding.GetEncoding, which
 * throws on a name it does not know.
 */
using System;
using System.Text;

namespace Syrenor.Helpers
{
	internal static class EncodingHelper
	{
		private static IdentifyEncoding idReader = new IdentifyEncoding();

		public static Encoding GetEncoding(byte[] sampleData)
		{ /* Convert Byte to Sbyte! */
			sbyte[] sample = new sbyte[sampleData.Length];
			// Bytes 128 to 255 become negative, for example 0xC3 becomes -61.
			for (int i = 0; i < sampleData.Length; sample[i] = (sbyte)sampleData[i], i++) ;

			string encodingStr = idReader.GetEncodingString(sample);
			return Encoding.GetEncoding(encodingStr);
		}

		public static Encoding GetEncoding(byte[] sampleData, int length)
		{ /* Convert Byte to Sbyte! */
			// Only the first length bytes are examined, and length must not exceed
			// sampleData.Length.
			sbyte[] sample = new sbyte[length];
			for (int i = 0; i < length; sample[i] = (sbyte)sampleData[i], i++) ;

			string encodingStr = idReader.GetEncodingString(sample);
			return Encoding.GetEncoding(encodingStr);
		}
	}
}
