using System.Collections.Generic;

namespace Syrenor.Index
{
    /// <summary>
    /// The posting list of one keyword in one field.
    /// </summary>
    interface IFieldKeywordIndex
    {
        int Count { get; }

        void Add(IndexDocInfo docInfo);

        IList<IndexDocInfo> Take(int start = 0, int length = int.MaxValue);

        /// <summary>
        /// The last posting added, or null when there is none.
        /// </summary>
        IndexDocInfo LastBufferedDoc();
    }
}
