using System;using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Collections;
using Syrenor.Documents;

namespace Syrenor.Search
{
    /// <summary>
    /// This class provides access to the list of documents found.
    /// </summary>
	[Serializable]
	[DataContract(Namespace="http://search-engine.example/zendarel/Search")]
    internal class Hits: IEnumerable
	{
		private List<HitDoc> _hitdocs;
		private TimeSpan _searchTime;

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="hitdocs"></param>
		public Hits( List<HitDoc> hitdocs )
		{
			// The given list is kept as is, so sorting and filtering through this object change
			// the caller's list too.
			_hitdocs = hitdocs;
			_searchTime = new TimeSpan( 0 );
		}

		public Hits()
		{
			_hitdocs = new List<HitDoc>();
			_searchTime = new TimeSpan(0);
		}

		public Hits( int capacity )
		{
			_hitdocs = new List<HitDoc>( capacity );
			_searchTime = new TimeSpan( 0 );
		}

		#region properties
		/// <summary>
		/// The list of documents.
		/// </summary>
		[DataMember]
		public List<HitDoc> HitDocs 
		{
			get 
			{ 
				return _hitdocs; 
			}
		}
		
		/// <summary>
		/// Total hits found with no page filter applied.
		/// </summary>
		[DataMember]
		public int OriginalCount {get;set;}

		/// <summary>
		/// time for search.
		/// </summary>
		[DataMember]
		public TimeSpan SearchTime 
		{
			get { return _searchTime; }
			set { _searchTime = value; }
		}

		/// <summary>
		/// The index is a position in the current list, after any sorting or filtering already
		/// applied.
		/// </summary>
		public Document GetDoc(int index)
		{
			return _hitdocs[index].GetDoc();
		}

		public Document GetDoc(int index, string[] fieldnames)
		{
			return _hitdocs[index].GetDoc(fieldnames);
		}

		/// <summary>
		/// Number of documents.
		/// </summary>
		[DataMember]
		public int Count
		{
			get
			{
				// Filters shrink the list, so this can be smaller than OriginalCount.
				return _hitdocs.Count;
			}
		}

		/// <summary>
		/// A plain stored value, separate from the list capacity passed to the constructor.
		/// </summary>
		[DataMember]
		public int Capacity { get; set; }

		[DataMember]
		public HitDoc this[int index]
		{
			get
			{
				return _hitdocs[index];
			}
		}

		#endregion
		#region IEnumerable Members

		/// <summary>
		/// Enumerates the live list, so changing HitDocs during enumeration makes the enumerator
		/// throw.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return _hitdocs.GetEnumerator();
		}

		#endregion
	}
	
}
