/*
 * String utilities covering comparison, reversal and whole-file text loading and writing. Others
 * detect runs of one repeated character and convert between ASCII and full-width forms. Similarity
 * produces a Levenshtein-based score and is the only method that relies on another, Minimum.
 */
using System;
using System.Linq;
using System.Text;

using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Syrenor.Helpers
{
	internal static class StringHelper
	{
		#region String Tools.

		/// <summary>
		/// A null a throws NullReferenceException, while a null b yields false.
		/// </summary>
		public static bool EqualIgnoreCase(string a, string b)
		{ return a.Equals(b, StringComparison.CurrentCultureIgnoreCase); }

		/// <summary>
		/// Reverses UTF-16 code units, so a surrogate pair comes out with its halves swapped.
		/// </summary>
		public static string ReverseString(string str)
		{
			char[] strChar = str.ToCharArray();
			Array.Reverse(strChar);
			string newStr = new string(strChar);
			return newStr;
		}

		#endregion

		#region File Tools.

		/// <summary>
		/// Returns null for a missing file rather than throwing.
		/// </summary>
		public static string LoadString(string file, Encoding encoding)
		{
			if (File.Exists(file))
			{
				using (StreamReader reader = new StreamReader(file, encoding))
				{ return reader.ReadToEnd(); }
			}
			else
			{ return null; }
		}

		public static string LoadString(string file)
		{
			if (File.Exists(file))
			{
				// Reads as UTF-8 unless a byte order mark indicates another encoding.
				using (StreamReader reader = new StreamReader(file))
				{ return reader.ReadToEnd(); }
			}
			else
			{ return null; }
		}

		public static void WriteString(string file, string str, Encoding encoding, bool append = false)
		{
			using (StreamWriter writer = new StreamWriter(file, append, encoding))
			{
				// WriteLine adds a line terminator after str.
				writer.WriteLine(str);
			}
		}

		public static void WriteString(string file, string str, bool append = false)
		{
			WriteString(file, str, Encoding.UTF8, append);
		}

		#endregion

		#region Space & Punctuation.

		public static bool IsRepeatNonsense(string input, int maxRepeat)
		{
			// Matches maxRepeat equal characters in a row: maxRepeat 3 gives (.)\1{2,}, which
			// matches "aaa" and, with IgnoreCase, "aAa".
			Regex objRegex = new Regex(string.Format("(.)\\1{{{0},}}", maxRepeat - 1), RegexOptions.IgnoreCase);
			return objRegex.Match(input).Success;
		}

		/// <summary>
		/// Space (32) becomes the ideographic space U+3000, and every other character below 127
		/// moves up by 65248 into the full-width block. For example, 'A' (65) becomes 65313.
		/// </summary>
		public static string ToSBC(string input)
		{
			char[] chars = input.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (chars[i] == 32)
				{
					chars[i] = (char)12288;
					continue;
				}

				if (chars[i] < 127)
				{
					chars[i] = (char)(chars[i] + 65248);
				}
			}

			return new string(chars);
		}

		public static string ToDBC(string input)
		{
			char[] chars = input.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (chars[i] == 12288)
				{
					chars[i] = (char)32;
					continue;
				}

				// Only 65281 to 65374 map back, giving 33 to 126, so 65313 returns to 'A'.
				if (chars[i] > 65280 && chars[i] < 65375)
				{
					chars[i] = (char)(chars[i] - 65248);
				}
			}

			return new string(chars);
		}

		#endregion

		#region Levenshtein.

		/// <summary>
		/// Returns 1 minus the edit distance divided by the longer length. "kitten" and "sitting"
		/// are at distance 3 with a longer length of 7, giving about 0.571. Two empty strings give
		/// 0 divided by 0, which is NaN.
		/// </summary>
		public static float Similarity(string str1, string str2)
		{
			int ld = 0, cost = 0, len1 = str1.Length, len2 = str2.Length;
			int[,] matrix = new int[len1 + 1, len2 + 1];

			// Turning a prefix into the empty string costs its length, which seeds the first
			// column and row.
			for (int i = 0; i <= len1; matrix[i, 0] = i++);
			for (int j = 0; j <= len2; matrix[0, j] = j++);

			for (int i = 1; i <= len1; i++)
			{
				for (int j = 1; j <= len2; j++)
				{
					cost = (str1[i - 1] == str2[j - 1]) ? 0 : 1;
					// The three candidates are substitution or match, insertion and deletion.
					matrix[i, j] = StringHelper.Minimum(matrix[i - 1, j - 1] + cost, matrix[i, j - 1] + 1, matrix[i - 1, j] + 1);
				}
			}

			ld = matrix[len1, len2];
			return 1 - (float)ld / Math.Max(str1.Length, str2.Length);
		}

		private static int Minimum(params int[] arr)
		{
			// With no arguments, int.MaxValue is returned.
			int min = int.MaxValue;
			foreach (int i in arr)
			{
				min = (min > i) ? i : min;
			}

			return min;
		}

		#endregion
	}
}
