/*
 * Presents several child searchers as one. Each search runs the query and scorer on every child in
 * turn and tags each hit with that child's position in the list. It then filters, sorts and trims
 * the merged set. That position is what SelectDoc(HitDoc) later uses to send a lookup back to the
 * child that found the hit, so the list order fixed at construction must not change between a
 * search and its lookups. String queries are parsed by the ANTLR lexer and parser, using a sample
 * document from the first child.
 */
using System;
using System.Collections.Generic;
using Syrenor.Analysis;
using System.ServiceModel.Web;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Antlr.Runtime;
using Syrenor.Search.Parsers;
using Syrenor.Documents;
namespace Syrenor.Search
{
  /// <summary>
  /// Lets JSONP callers name their callback through the callback query parameter, and allows the
  /// service to run with ASP.NET compatibility mode on or off.
  /// </summary>
  [JavascriptCallbackBehavior(UrlParameterName="callback"), AspNetCompatibilityRequirements(RequirementsMode=AspNetCompatibilityRequirementsMode.Allowed), ServiceBehavior(Namespace="http://vendor.example/zendarel/Search")]
  internal class MultiSearcher : MarshalByRefObject, ISearcher
  {
    /// <summary>
    /// Children in the order set by the constructors; a hit's IndexId is its child's index here.
    /// </summary>
    private List<ISearcher> searchers;
    public int DocCount
    {
      [WebGet(RequestFormat=WebMessageFormat.Json)]
      get
      {
        int count = 0;
        // Total across all children; for example, children holding 100 and 40 documents give 140.
        foreach (ISearcher searcher in this.searchers)
          count += searcher.DocCount;
        return count;
      }
    }
    public MultiSearcher(ISearcher[] searchers)
    {
      // Copies the array, so later changes to the caller's array do not reach this list, and sorts
      // the copy with the searchers' own comparison.
      this.searchers = new List<ISearcher>(searchers);
      this.searchers.Sort();
    }
    public MultiSearcher(List<ISearcher> searchers)
    {
      // Keeps the caller's list itself and sorts it in place, so reordering that list later would
      // make stored IndexIds point at the wrong child.
      this.searchers = searchers;
      this.searchers.Sort();
    }
    public Hits Search(Query query)
    {
      // A resultCount of -1 means no limit.
      return this.Search(query, -1);
    }
    public Hits Search(Query query, int resultCount)
    {
      return this.Search(query, new DefaultScorer(), null, new ScoreSorter(), resultCount);
    }
    public Hits Search(Query query, IHitsScorer scorer)
    {
      return this.Search(query, scorer, -1);
    }
    public Hits Search(Query query, IHitsScorer scorer, int resultCount)
    {
      return this.Search(query, scorer, null, new ScoreSorter(), resultCount);
    }
    public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter)
    {
      return this.Search(query, scorer, filter, -1);
    }
    public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, int resultCount)
    {
      return this.Search(query, scorer, filter, new ScoreSorter(), resultCount);
    }
    public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
    {
      return this.Search(query, scorer, filter, sorter, -1);
    }
    public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
    {
      // Children receive only the query and scorer, while the filter, sort and limit apply once to
      // the merged set, so the limit counts across all children rather than per child.
      Hits hits = new Hits();
      for (int index = 0; index < this.searchers.Count; ++index)
      {
        Hits childHits = this.searchers[index].Search(query, scorer);
        hits.OriginalCount += childHits.OriginalCount;
        hits.SearchTime += childHits.SearchTime;
        foreach (HitDoc hitDoc in childHits.HitDocs)
        {
          // Wrapping each hit with the child's index is what lets SelectDoc(HitDoc) route it back.
          hits.HitDocs.Add(new MultiSearchHitDoc(index, hitDoc));
        }
      }
      if (filter != null)
        filter.Filter(hits);
      if (sorter != null)
        sorter.Sort(hits);
      // Trims after sorting: if Count is 11 and resultCount is 5, the 6 entries from index 5
      // onward are removed, keeping the first five under the chosen sorter.
      if (resultCount >= 0 && hits.Count > resultCount)
        hits.HitDocs.RemoveRange(resultCount, hits.Count - resultCount);
      return hits;
    }
    [WebGet(RequestFormat=WebMessageFormat.Json)]
    public Hits Search(string queryString)
    {
      // The overload chain from here ends with no analyzer, scorer, filter or sorter and a limit
      // of int.MaxValue.
      return this.Search(queryString, null);
    }
    public Hits Search(string queryString, IAnalyzer analyzer)
    {
      // A bare null binds to the IHitsScorer overload, because null cannot convert to int.
      return this.Search(queryString, analyzer, null);
    }
    public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter)
    {
      return this.Search(queryString, analyzer, scorer, filter, null);
    }
    public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, int resultCount)
    {
      return this.Search(queryString, analyzer, scorer, filter, null, resultCount);
    }
    public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
    {
      // int.MaxValue never trims anything, since a list cannot hold more entries than that.
      return this.Search(queryString, analyzer, scorer, filter, sorter, int.MaxValue);
    }
    public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
    {
      // Characters become tokens and then a parsed Query; the parser needs its sample document and
      // analyzer set before query() runs.
      ANTLRStringStream input = new ANTLRStringStream(queryString);
      QueryLexer queryLexer = new QueryLexer(input);
      CommonTokenStream tokens = new CommonTokenStream(queryLexer);
      QueryParser queryParser = new QueryParser(tokens);
      queryParser.SampleDoc = this.SelectDoc();
      queryParser.Analyzer = analyzer;
      return this.Search(queryParser.query().value, scorer, filter, sorter, resultCount);
    }
    public Hits Search(string queryString, IAnalyzer analyzer, int resultCount)
    {
      return this.Search(queryString, analyzer, null, resultCount);
    }
    public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer)
    {
      return this.Search(queryString, analyzer, scorer, null);
    }
    public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, int resultCount)
    {
      return this.Search(queryString, analyzer, scorer, null, resultCount);
    }
    [WebGet(RequestFormat=WebMessageFormat.Json)]
    public Document SelectDoc()
    {
      return this.searchers[0].SelectDoc();
    }
    [WebGet(RequestFormat=WebMessageFormat.Json)]
    public Document SelectDoc(HitDoc doc)
    {
      // Only hits produced by this class carry a child index. An index outside the list yields
      // null, and any other hit type throws.
      if (doc is MultiSearchHitDoc)
      {
        MultiSearchHitDoc multiSearchHitDoc = doc as MultiSearchHitDoc;
        if (multiSearchHitDoc.IndexId >= 0 && multiSearchHitDoc.IndexId < this.searchers.Count)
          return this.searchers[multiSearchHitDoc.IndexId].SelectDoc(doc);
        return null;
      }
      throw new ArgumentException("docInfo is not a MultiSearcher s2.");
    }
    [WebGet(RequestFormat=WebMessageFormat.Json)]
    public Document SelectDoc(HitDoc doc, string[] fieldnames)
    {
      throw new NotSupportedException();
    }
    [WebGet(RequestFormat=WebMessageFormat.Json)]
    public List<Document> SelectDoc(HitDoc[] docs)
    {
      List<Document> documentList = new List<Document>();
      // Each entry goes through SelectDoc(HitDoc), so the list may hold nulls for out-of-range
      // indexes, and one hit of another type aborts the whole call.
      foreach (HitDoc doc in docs)
        documentList.Add(this.SelectDoc(doc));
      return documentList;
    }
    [WebGet(RequestFormat=WebMessageFormat.Json)]
    public List<Document> SelectDoc(HitDoc[] docs, string[] fieldnames)
    {
      throw new NotSupportedException();
    }
    [WebGet(RequestFormat=WebMessageFormat.Json)]
    public Document SelectDoc(int docId)
    {
      throw new NotSupportedException();
    }
    [WebGet(RequestFormat=WebMessageFormat.Json)]
    public Document SelectDoc(int docId, string[] fieldnames)
    {
      throw new NotSupportedException();
    }
    [WebGet(RequestFormat=WebMessageFormat.Json)]
    public List<Document> SelectDoc(int[] docIds)
    {
      throw new NotSupportedException();
    }
    [WebGet(RequestFormat=WebMessageFormat.Json)]
    public List<Document> SelectDoc(int[] docIds, string[] fieldnames)
    {
      throw new NotSupportedException();
    }
    [WebGet(RequestFormat=WebMessageFormat.Json)]
    public List<Field> SelectField(int[] docIds, string fieldName)
    {
      throw new NotSupportedException();
    }
    [WebGet(RequestFormat=WebMessageFormat.Json)]
    public List<Field> SelectField(HitDoc[] docs, string fieldName)
    {
      List<Field> fieldList = new List<Field>();
      // Fields are read through each hit's own GetDoc rather than through a child searcher.
      foreach (HitDoc doc in docs)
        fieldList.Add(doc.GetDoc().GetField(fieldName));
      return fieldList;
    }
    [WebGet(RequestFormat=WebMessageFormat.Json)]
    public Field SelectField(int docId, string fieldname)
    {
      throw new NotSupportedException();
    }
    [WebGet(RequestFormat=WebMessageFormat.Json)]
    public Field SelectField(HitDoc doc, string fieldname)
    {
      return doc.GetDoc().GetField(fieldname);
    }
    public int CompareTo(object obj)
    {
      // The other searcher's count is compared with this one's, so larger searchers sort first:
      // this with 100 documents against one with 50 gives 50.CompareTo(100), which is negative and
      // places this first.
      return (obj as ISearcher).DocCount.CompareTo(this.DocCount);
    }
    public void Dispose()
    {
      // Every child is disposed here, so the children belong to this instance once passed in.
      foreach (ISearcher searcher in this.searchers)
        searcher.Dispose();
    }
  }
}
