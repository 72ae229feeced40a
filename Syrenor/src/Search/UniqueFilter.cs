/*
 * Removes, in place, each hit whose field value repeats an earlier hit's value, keeping first
 * occurrences in their order.
 */
using System;
using Syrenor.Analysis;
using System.Collections;

namespace Syrenor.Search
{
	/// <summary>
	/// Unique hits by a specific easy document field.
	/// </summary>
	[Serializable]
	internal class UniqueFilter : IHitsFilter
	{
		private string _field;

		public UniqueFilter( string field )
		{
			_field = field;
		}
 
		public void Filter(Hits hits )
		{
			Hashtable table = new Hashtable();

			int i = 0;

			while( i < hits.Count ) 
			{
				string val = hits.GetDoc( i ).GetField( _field ).Value.ToString();
				if( table.ContainsKey( val ) )
				{
					hits.HitDocs.RemoveAt( i );
					// Stepping back offsets the increment below, so the hit that shifted into this
					// index is still checked.
					i--;
				}
				else
				{
					table.Add(val, null);
				}
                i++;
			}

		}
	
	}

}
