/*
 * Sorts a Hits list in place by document id, ascending or descending, by passing itself as the
 * comparer to the list's Sort.
 */
using System;

namespace Syrenor.Search
{
   
	[Serializable]
	internal class DocIdSorter : IHitsSorter
	{
		private bool m_ASC = true;

		public DocIdSorter(bool ascending)
		{
			m_ASC = ascending;
		}

		public void Sort(Hits hits)
		{
			hits.HitDocs.Sort( this );
		}

        #region IComparer Members


        public int Compare(HitDoc x, HitDoc y)
        {
            if (m_ASC)
                return x.DocId.CompareTo(y.DocId);

            // Descending order swaps the operands, so ids 3 and 7 give 7.CompareTo(3), a positive
            // result, placing 7 first.
            return y.DocId.CompareTo(x.DocId);
        }    

		#endregion
        #region IHitsSorter Members

        public override bool Equals(object obj)
        {
            return obj is DocIdSorter && ((DocIdSorter)obj).m_ASC == m_ASC;
        }

        public override int GetHashCode()
        {
            string key = string.Format("ZENDAREL.SEARCH.DOCIDSORTER");
            return key.GetHashCode();
        }

        #endregion
        
    }
}
