using System.Collections;

namespace Syrenor.Collections
{
	/// <summary>
	/// A file-based hashtable with string keys (BigHashStorage, BigHashStorageCore).
	/// </summary>
	internal interface IBHS : IDictionary
	{
		bool ContainsKey(object key);

		void Flush();

		void Close();
	}
}
