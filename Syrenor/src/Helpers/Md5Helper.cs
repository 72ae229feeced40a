using System.Security.Cryptography;
using System.Text;

namespace Syrenor.Helpers
{
	internal static class Md5Helper
	{
		/// <summary>
		/// The MD5 of the UTF-8 text as 32 lower-case hex digits.
		/// </summary>
		public static string GetMd5String(string text)
		{
			using (MD5 md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
				StringBuilder builder = new StringBuilder(hash.Length * 2);
				foreach (byte b in hash)
				{
					builder.Append(b.ToString("x2"));
				}
				return builder.ToString();
			}
		}
	}
}
