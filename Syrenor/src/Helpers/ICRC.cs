namespace Syrenor.Helpers
{
	/// <summary>
	/// A running checksum that is fed bytes and read back from Value.
	/// </summary>
	internal interface ICRC
	{
		long Value { get; set; }

		void Reset();
	}
}
