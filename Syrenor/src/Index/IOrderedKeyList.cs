using System.Collections.Generic;

namespace Syrenor.Index
{
    /// <summary>
    /// Every keyword of the index, in order, for prefix, wildcard and regex searches.
    /// </summary>
    interface IOrderedKeyList
    {
        List<string> InnerList { get; }

        void Insert(string keyword);
    }
}
