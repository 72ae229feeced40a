/*
 * Computes a 16-bit checksum one byte at a time, keeping the running value in _value. Reset or
 * Crc(ucrc, buf) set the starting value, and each further Crc call folds more bytes into it. The
 * two 16-entry tables are indexed by the two nibbles of the value's high byte.
 */
using System;

namespace Syrenor.Helpers
{
	internal class CRC16 : ICRC
	{
		#region ICRC Members

		public long Value
		{
			get { return _value; }
			// Only the low 16 bits of the assigned long are kept.
			set { _value = (ushort)value; }
		}

		public void Reset()
		{ _value = 0; }

		#endregion

		#region Fields.

		public ushort[] uppercrctab = new ushort[] {
			0x0000, 0x1231, 0x2462, 0x3653, 0x48c4, 0x5af5, 0x6ca6, 0x7e97,
			0x9188, 0x83b9, 0xb5ea, 0xa7db, 0xd94c, 0xcb7d, 0xfd2e, 0xef1f
		};

		public ushort[] lowercrctab = new ushort[] {
			0x0000, 0x1021, 0x2042, 0x3063, 0x4084, 0x50a5, 0x60c6, 0x70e7,
			0x8108, 0x9129, 0xa14a, 0xb16b, 0xc18c, 0xd1ad, 0xe1ce, 0xf1ef
		}; 

		private ushort _value;

		#endregion

		#region Constructor Func.

		public CRC16() : base() { }

		#endregion

		#region CRC Alg.

		public void Crc(ushort ucrc, byte[] buf)
		{
			_value = ucrc;
			Crc(buf);
		}

		public void Crc(int bval)
		{
			// sr and lr are the upper and lower nibbles of the high byte, which the shift below
			// pushes out.
			ushort sr = (ushort)((_value >> 12) & 0x0f);
			ushort lr = (ushort)((_value >> 8) & 0x0f);
			ushort t = _value;
			// The old low byte moves to the high byte and the new byte becomes the low byte.
			t = (ushort)(((t & 0xff) << 8) | bval); //Low & High.
			t = (ushort)(t ^ (uppercrctab[sr - 1 + 1] ^ lowercrctab[lr - 1 + 1]));
			_value = t;
		}

		public void Crc(byte[] buffer)
		{ Crc(buffer, 0, buffer.Length); }

		public void Crc(byte[] buf, int off, int len)
		{
			if (buf == null)
			{ throw new ArgumentNullException("buf"); }

			// The range from off to off + len must lie inside buf.
			if (off < 0 || len < 0 || off + len > buf.Length)
			{ throw new ArgumentOutOfRangeException(); }

			int r;
			for (r = off; r < off + len; r++)
			{ Crc(buf[r]); }
		}

		#endregion
	}
}
