using System;

namespace Syrenor.Search
{
	/// <summary>
	/// Create a filter to hits, so only return documents which 
	/// resides between index and count with the list.
	/// </summary>
	[Serializable]
	internal class PageFilter : IHitsFilter
	{
		private int _index;
		private int _count;

		public PageFilter(int index, int count)
		{
			_index = index;
			_count = count;			
		}

		#region IHitsFilter Members

		/// <summary>
		/// Filter hits by page setting.
		/// </summary>
		/// <param name="hits">Hits</param>
		public void Filter(Hits hits)
		{
			lock(this)
			{
				// Drops the first _index hits. If the index is at or past the end, every hit is
				// removed and the result is empty.
				if( _index < hits.Count )
				{
                    int i = _index;
                    hits.HitDocs.RemoveRange(0, i);
				}
				else
				{
                    int i = hits.Count;
                    hits.HitDocs.RemoveRange(0, i);
				}
				
				// Keeps at most _count of what remains. Example: with 25 hits, index 10 and count
				// 10, hits 10 to 19 remain.
				if( hits.Count > _count )
				{
					hits.HitDocs.RemoveRange( _count, hits.Count-_count );
				}
			}
		}

		#endregion

		public override bool Equals(object obj)
		{
			PageFilter pf = obj as PageFilter;
			if (pf == null)
				return false;
			// Two page filters are equal when both the start index and the page size match.
			return this._index.Equals(pf._index) && this._count.Equals(pf._count);
		}

		public override int GetHashCode()
		{
			string key = string.Format("ZENDAREL.SEARCH.PAGEFILTER_{0}_{1}", _index, _count);
			return key.GetHashCode();
		}
	}
}
