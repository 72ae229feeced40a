using System.Collections;
using Syrenor.Documents;

namespace Syrenor.Index
{
    /// <summary>
    /// The stored documents in the order they were added.
    /// </summary>
    interface IDocMainList
    {
        int Count { get; }

        IList InnerList { get; }

        Document First();

        Document Last();

        Document Single(int index);

        void Add(Document doc);
    }
}
