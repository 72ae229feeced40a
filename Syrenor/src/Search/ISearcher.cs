using System;
using Syrenor.Documents;

namespace Syrenor.Search
{
    /// <summary>
    /// Searches one or more indexes and reads the documents that were found.
    /// </summary>
    internal interface ISearcher : IDisposable
    {
        int DocCount { get; }

        Hits Search(Query query, IHitsScorer scorer);

        Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter);

        Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount);

        Document SelectDoc();

        Document SelectDoc(HitDoc doc);

        Document SelectDoc(HitDoc doc, params string[] fieldnames);

        Field SelectField(HitDoc doc, string fieldname);
    }
}
