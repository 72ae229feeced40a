/*
 * A list kept in a file, where Get decodes one item with the formatter it is given.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Syrenor.Collections
{
	/// <summary>
	/// A file-based list (BigList, BigListCore).
	/// </summary>
	internal interface IBigList : IList
	{
		object Get(int index, IFormatter formatter);

		void AddRange(ICollection array);

		List<TOutput> ConvertTo<TOutput>();

		void Flush();

		void Close();
	}
}
