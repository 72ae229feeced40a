namespace Syrenor.Helpers
{
	/// <summary>
	/// The type tag ObjectConverter writes as the first byte of every stored value. The values are
	/// part of the file format and must not change.
	/// </summary>
	internal enum ObjectType : byte
	{
		Null = 0,
		String = 1,
		Bytes = 2,
		SByte = 3,
		Char = 4,
		Int16 = 5,
		UInt16 = 6,
		Int32 = 7,
		UInt32 = 8,
		Int64 = 9,
		UInt64 = 10,
		Single = 11,
		Double = 12,
		DateTime = 13,
		TimeSpan = 14,
		Int16Array = 15,
		UInt16Array = 16,
		Int32Array = 17,
		UInt32Array = 18,
		Int64Array = 19,
		UInt64Array = 20,
		SingleArray = 21,
		DoubleArray = 22,
		TimeSpanArray = 23,
		IPAddress = 24,
		IPAddressArray = 25,
		Object = 26
	}
}
