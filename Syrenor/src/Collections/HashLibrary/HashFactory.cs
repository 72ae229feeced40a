using System;
using System.Collections;
using System.Text;

namespace Syrenor.Collections.HashLibrary
{
	/// <summary>
	/// String hashes for BigHashStorageCore. They are stored on disk, so each one depends only on
	/// the key's UTF-8 bytes, never on the process or the runtime.
	/// </summary>
	internal static class HashFactory
	{
		public static IEqualityComparer CreateEqualityComparer(HashType type)
		{
			switch (type)
			{
				case HashType.MD5:
					return new Md5Hash();
				case HashType.MySql:
					return new MySqlHash();
				case HashType.JSHash:
					return new JSHash();
				default:
					throw new ArgumentOutOfRangeException("type");
			}
		}

		private abstract class StringHash : IEqualityComparer
		{
			public new bool Equals(object x, object y)
			{
				return object.Equals(x, y);
			}

			public int GetHashCode(object obj)
			{
				return Hash(Encoding.UTF8.GetBytes(obj.ToString()));
			}

			protected abstract int Hash(byte[] key);
		}

		/// <summary>
		/// The first four bytes of the key's MD5, little-endian.
		/// </summary>
		private sealed class Md5Hash : StringHash
		{
			protected override int Hash(byte[] key)
			{
				using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
				{
					byte[] hash = md5.ComputeHash(key);
					return hash[0] | (hash[1] << 8) | (hash[2] << 16) | (hash[3] << 24);
				}
			}
		}

		/// <summary>
		/// MySQL's hash of binary strings (nr, nr2).
		/// </summary>
		private sealed class MySqlHash : StringHash
		{
			protected override int Hash(byte[] key)
			{
				uint nr = 1, nr2 = 4;
				foreach (byte b in key)
				{
					nr ^= (((nr & 63) + nr2) * b) + (nr << 8);
					nr2 += 3;
				}
				return (int)nr;
			}
		}

		/// <summary>
		/// Justin Sobel's bitwise hash.
		/// </summary>
		private sealed class JSHash : StringHash
		{
			protected override int Hash(byte[] key)
			{
				uint hash = 1315423911;
				foreach (byte b in key)
				{
					hash ^= (hash << 5) + b + (hash >> 2);
				}
				return (int)hash;
			}
		}
	}
}
