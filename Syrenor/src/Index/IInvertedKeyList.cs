using System.Collections.Generic;

namespace Syrenor.Index
{
    /// <summary>
    /// Every keyword of the index spelt backwards, in order, for postfix searches.
    /// </summary>
    interface IInvertedKeyList
    {
        List<string> InnerList { get; }

        void Insert(string keyword);
    }
}
