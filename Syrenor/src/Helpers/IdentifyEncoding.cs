using System.Text;
using UtfUnknown;

namespace Syrenor.Helpers
{
	/// <summary>
	/// Guesses the charset of a text sample. The detection is handed on to the UTF.Unknown
	/// package; a sample it cannot place is taken as UTF-8.
	/// </summary>
	internal class IdentifyEncoding
	{
		/// <summary>
		/// Returns a name that Encoding.GetEncoding accepts.
		/// </summary>
		public string GetEncodingString(sbyte[] rawtext)
		{
			byte[] bytes = new byte[rawtext.Length];
			System.Buffer.BlockCopy(rawtext, 0, bytes, 0, rawtext.Length);

			DetectionResult result = CharsetDetector.DetectFromBytes(bytes);
			if (result.Detected != null && result.Detected.Encoding != null)
			{
				return result.Detected.Encoding.WebName;
			}
			return Encoding.UTF8.WebName;
		}
	}
}
