/*
 * Combines several hit sorters into one ordering. Sort hands itself to List.Sort, and each
 * comparison asks the sorters in their given order, where the first nonzero result decides.
 */
using System;
using System.Collections;

namespace Syrenor.Search
{
   
    /// <summary>
    /// Sort hits using multiple hits sorter
    /// </summary>
	[Serializable]
	internal class MultiSorter :  IHitsSorter
	{

		private IHitsSorter[] _sorters;

		public MultiSorter(params IHitsSorter[] sorters)
		{
			_sorters = sorters;
		}		

		public void Sort(Hits hits)
		{
			hits.HitDocs.Sort( this );
		}

		//---------------------------------------------------------
		#region IComparer Members
		public int Compare(HitDoc x, HitDoc y)
		{
            foreach (IHitsSorter sorter in _sorters)
            {
                int comResult = sorter.Compare(x, y);
                if (comResult != 0)
                    return comResult;
            }

            // When every sorter reports a tie, or none were given, ascending document id decides,
            // so hits with distinct ids never compare as equal.
            return x.DocId.CompareTo(y.DocId);
		}
		#endregion
		//----------------------------------------------------------

		#region IHitsSorter Members

		public override bool Equals(object obj)
		{
            // Also accepts a bare sorter array, compared element by element in order with this
            // instance's sorters.
            IHitsSorter[] sorters = obj is MultiSorter ? ((MultiSorter)obj)._sorters : obj as IHitsSorter[];
            if (sorters != null)
            {

                if (sorters.Length != _sorters.Length)
                    return false;

                for (int i = 0; i < sorters.Length; i++)
                {
                    if (!sorters[i].Equals(_sorters[i]))
                        return false;
                }
                return true;
            }

            return false;
		}

		public override int GetHashCode()
		{
			string key = "ZENDAREL.SEARCH.MULTISORTER_";
			// Joins all hashes but the last with underscores and then appends the last, so two
			// sorters give a key ending in "h1_h2".
			for (int i=0;i<_sorters.Length-1;i++)
			{
				key += _sorters[i].GetHashCode() + "_";
			}
			if (_sorters.Length > 0)
				key += _sorters[_sorters.Length-1].GetHashCode();

			return key.GetHashCode();
		}

		#endregion
	}
}
