using System.Collections.Generic;

namespace Syrenor.Search
{
    /// <summary>
    /// Orders the hits of a result.
    /// </summary>
    internal interface IHitsSorter : IComparer<HitDoc>
    {
        void Sort(Hits hits);
    }
}
