using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using Syrenor.Analysis;

namespace Syrenor.Search
{
    /// <summary>
    /// Represents searchers that run a query on several searchers in parallel and merge their hits.
    /// </summary>
    [JavascriptCallbackBehavior(UrlParameterName = "callback")]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(Namespace = "http://indexer.example/zendarel/Search")]
    class ParallelSearcher : ISearcher
    {
        private List<ISearcher> searchers;

        /// <summary>
        /// Gets the number of hit documents on this searcher.
        /// </summary>
        public int DocCount
        {
            [WebGet(RequestFormat = WebMessageFormat.Json)]
            get
            {
                int sum = 0;
                foreach (ISearcher s in searchers)
                    sum += s.DocCount;

                return sum;
            }
        }

        /// <summary>
        /// Gets the time when this searcher lastly opened all files.
        /// </summary>
        public DateTime OpenTime
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParallelSearcher"/> class.
        /// </summary>
        /// <param name="searchers">The searchers to run queries on.</param>
        public ParallelSearcher(List<ISearcher> searchers)
        {
            this.searchers = searchers;
            // Sorting needs the searchers to be comparable, or it throws. The list passed in is
            // sorted in place and kept, so the caller's list is reordered, and later changes to it
            // show up here. The sorted position is the index stored in every merged hit.
            this.searchers.Sort();
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ParallelSearcher"/> class.
        /// </summary>
        /// <param name="searchers">The searchers to run queries on.</param>
        public ParallelSearcher(ISearcher[] searchers)
        {
            this.searchers = new List<ISearcher>(searchers);
            // The array is copied before sorting, so the caller's array keeps its order.
            this.searchers.Sort();
        }

        /// <summary>
        /// Searches hits for a query.
        /// </summary>
        /// <param name="query">A query.</param>
        /// <param name="scorer">An implementation to score hits.</param>
        /// <param name="filter">An implementation to filter hits.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter)
        {
            // -1 means no limit on the number of results.
            return Search(query, scorer, filter, -1);
        }

        /// <summary>
        /// Searches hits for a query.
        /// </summary>
        /// <param name="query">A query.</param>
        /// <param name="scorer">An implementation to score hits.</param>
        /// <param name="filter">An implementation to filter hits.</param>
        /// <param name="resultCount">The count of hit documents to be retrieved.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, int resultCount)
        {
            return Search(query, scorer, filter, new ScoreSorter(), resultCount);
        }

        /// <summary>
        /// Searches hits for a query.
        /// </summary>
        /// <param name="query">A query.</param>
        /// <param name="scorer">An implementation to score hits.</param>
        /// <param name="filter">An implementation to filter hits.</param>
        /// <param name="sorter">An implementation to sort hits.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
        {
            return Search(query, scorer, filter, sorter, -1);
        }
        
        /// <summary>
        /// Searches hits for a query.
        /// </summary>
        /// <param name="query">A query.</param>
        /// <param name="scorer">An implementation to score hits.</param>
        /// <param name="filter">An implementation to filter hits.</param>
        /// <param name="sorter">An implementation to sort hits.</param>
        /// <param name="resultCount">The count of hit documents to be retrieved.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
        {
            DateTime start = DateTime.Now;
            Hits ret;

            // One thread runs per searcher. Each thread gets no filter and no sorter, so filtering
            // and sorting happen once, after the merge.
            SearcherThread[] threads = new SearcherThread[searchers.Count];
            for (int i = 0; i < threads.Length; i++)
            {
                threads[i] = new SearcherThread(searchers[i], query, scorer, null, null);
                threads[i].Start();
            }
            for (int i = 0; i < threads.Length; i++)
            {
                try
                {
                    // Join exceptions are swallowed so that the thread's own Error is checked. The
                    // first failing searcher in sorted order is rethrown, only after every earlier
                    // thread has been joined; later threads are not joined first.
                    threads[i].Join();
                }
                catch { }
                if (threads[i].Error != null)
                {
                    // Rethrowing with "throw" on a stored exception resets its stack trace.
                    throw threads[i].Error;
                }
            }
            
            ret = new Hits();
            for (int i = 0; i < threads.Length; i++)
            {
                // A searcher with no result adds nothing, and its hits do not count toward
                // OriginalCount.
                if (threads[i].Result == null)
                    continue;

                ret.OriginalCount += threads[i].Result.OriginalCount;
                foreach (HitDoc hitDoc in threads[i].Result.HitDocs)
                {
                    // Each hit is wrapped with its searcher's index i, so SelectDoc can later send
                    // it back to the searcher that found it.
                    ret.HitDocs.Add(new MultiSearchHitDoc(i, hitDoc));
                }
            }

            // Sorting comes before filtering and trimming, so the hits kept are the best ones that
            // survive the filter, in sorted order.
            if (sorter != null)
                sorter.Sort(ret);

            if (filter != null)
                filter.Filter(ret);

            // A negative count keeps every hit, while 0 removes them all. With 3 searchers giving
            // 40 hits and a count of 10, 30 hits are removed from the end.
            if (resultCount >= 0 && ret.Count > resultCount)
                ret.HitDocs.RemoveRange(resultCount, ret.Count - resultCount);

            // The time measured covers every thread, the merge, the sort and the filter.
            ret.SearchTime = DateTime.Now - start;
            return ret;
        }

        /// <summary>
        /// Searches hits for a query string.
        /// </summary>
        /// <param name="queryString">A query string.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public Hits Search(string queryString)
        {
            return Search(queryString, null);
        }

        /// <summary>
        /// Searches hits for a query string.
        /// </summary>
        /// <param name="queryString">A query string.</param>
        /// <param name="analyzer">An analyzer for the query string.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        public Hits Search(string queryString, IAnalyzer analyzer)
        {
            return Search(queryString, analyzer, null);
        }

        /// <summary>
        /// Searches hits for a query string.
        /// </summary>
        /// <param name="queryString">A query string.</param>
        /// <param name="analyzer">An analyzer for the query string.</param>
        /// <param name="scorer">An implementation to score hits.</param>
        /// <param name="filter">An implementation to filter hits.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter)
        {
            return Search(queryString, analyzer, scorer, filter, null);
        }

        /// <summary>
        /// Searches hits for a query string.
        /// </summary>
        /// <param name="queryString">A query string.</param>
        /// <param name="analyzer">An analyzer for the query string.</param>
        /// <param name="scorer">An implementation to score hits.</param>
        /// <param name="filter">An implementation to filter hits.</param>
        /// <param name="resultCount">The count of hit documents to be retrieved.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, int resultCount)
        {
            return Search(queryString, analyzer, scorer, filter, null, resultCount);
        }

        /// <summary>
        /// Searches hits for a query string.
        /// </summary>
        /// <param name="queryString">A query string.</param>
        /// <param name="analyzer">An analyzer for the query string.</param>
        /// <param name="scorer">An implementation to score hits.</param>
        /// <param name="filter">An implementation to filter hits.</param>
        /// <param name="sorter">An implementation to sort hits.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
        {
            // int.MaxValue means no trimming here, unlike -1 in the Query overloads; both keep
            // every hit.
            return Search(queryString, analyzer, scorer, filter, sorter, int.MaxValue);
        }
        
        /// <summary>
        /// Searches hits for a query string.
        /// </summary>
        /// <param name="queryString">A query string.</param>
        /// <param name="analyzer">An analyzer for the query string.</param>
        /// <param name="scorer">An implementation to score hits.</param>
        /// <param name="filter">An implementation to filter hits.</param>
        /// <param name="sorter">An implementation to sort hits.</param>
        /// <param name="resultCount">The count of hit documents to be retrieved.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
        {
            // The query string is parsed with the ANTLR lexer and parser into a Query tree. The
            // sample document and the analyzer are set before parsing so the parser can use them.
            Antlr.Runtime.ICharStream cstream = new Antlr.Runtime.ANTLRStringStream(queryString);
            Syrenor.Search.Parsers.QueryLexer lex = new Syrenor.Search.Parsers.QueryLexer(cstream);
            Antlr.Runtime.CommonTokenStream tstream = new Antlr.Runtime.CommonTokenStream(lex);
            Syrenor.Search.Parsers.QueryParser parser = new Syrenor.Search.Parsers.QueryParser(tstream);
            // The sample comes from the first searcher after sorting; with no searchers this
            // throws.
            parser.SampleDoc = SelectDoc();
            parser.Analyzer = analyzer;
            Syrenor.Search.Parsers.QueryParser.query_return qret = parser.query();
            return Search(qret.value, scorer, filter, sorter, resultCount);
        }

        /// <summary>
        /// Searches hits for a query string.
        /// </summary>
        /// <param name="queryString">A query string.</param>
        /// <param name="analyzer">An analyzer for the query string.</param>
        /// <param name="resultCount">The count of hit documents to be retrieved.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        public Hits Search(string queryString, IAnalyzer analyzer, int resultCount)
        {
            return Search(queryString, analyzer, null, resultCount);
        }

        /// <summary>
        /// Searches hits for a query string.
        /// </summary>
        /// <param name="queryString">A query string.</param>
        /// <param name="analyzer">An analyzer for the query string.</param>
        /// <param name="scorer">An implementation to score hits.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer)
        {
            return Search(queryString, analyzer, scorer, null);
        }

        /// <summary>
        /// Searches hits for a query string.
        /// </summary>
        /// <param name="queryString">A query string.</param>
        /// <param name="analyzer">An analyzer for the query string.</param>
        /// <param name="scorer">An implementation to score hits.</param>
        /// <param name="resultCount">The count of hit documents to be retrieved.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, int resultCount)
        {
            return Search(queryString, analyzer, scorer, null, resultCount);
        }

        /// <summary>
        /// Searches hits for a query.
        /// </summary>
        /// <param name="query">A query.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        public Hits Search(Query query)
        {
            return Search(query, -1);
        }

        /// <summary>
        /// Searches hits for a query.
        /// </summary>
        /// <param name="query">A query.</param>
        /// <param name="resultCount">The count of hit documents to be retrieved.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        public Hits Search(Query query, int resultCount)
        {
            return Search(query, new DefaultScorer(), null, new ScoreSorter(), resultCount);
        }

        /// <summary>
        /// Searches hits for a query.
        /// </summary>
        /// <param name="query">A query.</param>
        /// <param name="scorer">An implementation to score hits.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        public Hits Search(Query query, IHitsScorer scorer)
        {
            return Search(query, scorer, -1);
        }

        /// <summary>
        /// Searches hits for a query.
        /// </summary>
        /// <param name="query">A query.</param>
        /// <param name="scorer">An implementation to score hits.</param>
        /// <param name="resultCount">The count of hit documents to be retrieved.</param>
        /// <returns><see cref="Syrenor.Search.Hits"/>, the result of the search.</returns>
        public Hits Search(Query query, IHitsScorer scorer, int resultCount)
        {
            return Search(query, scorer, null, new ScoreSorter(), resultCount);
        }

        /// <summary>
        /// Selects a document that was indexed during sampling.
        /// </summary>
        /// <returns>A document.</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public Syrenor.Documents.Document SelectDoc()
        {
            // This throws if the searcher list is empty.
            return searchers[0].SelectDoc();
        }

        /// <summary>
        /// Returns a document denoted by a hit document.
        /// </summary>
        /// <param name="doc">A hit document to be identified.</param>
        /// <returns>A document denoted by <paramref name="doc"/>.</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public Syrenor.Documents.Document SelectDoc(HitDoc doc)
        {
            // Only hits produced by this class's merge carry the searcher that found them; hits
            // from elsewhere are rejected.
            if (!(doc is MultiSearchHitDoc))
                throw new ArgumentException("doc is not a MultiSearchHitDoc type.");

            // The call is sent on to the searcher recorded in the hit, not to a searcher picked
            // here.
            return doc.Searcher.SelectDoc(doc);
        }

        /// <summary>
        /// Returns a document denoted by a hit document, limited by field names.
        /// </summary>
        /// <param name="doc">A hit document to be identified.</param>
        /// <param name="fieldnames">The names of the fields associated with the document.</param>
        /// <returns>A document denoted by <paramref name="doc"/> and limited by <paramref name="fieldnames"/>.</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public Syrenor.Documents.Document SelectDoc(HitDoc doc, string[] fieldnames)
        {
            if (!(doc is MultiSearchHitDoc))
                throw new ArgumentException("doc is not a MultiSearchHitDoc type.");

            return doc.Searcher.SelectDoc(doc, fieldnames);
        }

        /// <summary>
        /// Returns a list of documents denoted by hit documents.
        /// </summary>
        /// <param name="docs">A list of hit documents to be identified.</param>
        /// <returns>A list of documents denoted by <paramref name="docs"/>.</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<Syrenor.Documents.Document> SelectDoc(HitDoc[] docs)
        {
            List<Syrenor.Documents.Document> rets = new List<Syrenor.Documents.Document>();
            // A single invalid hit throws and throws away the documents already collected.
            foreach (HitDoc doc in docs)
                rets.Add(SelectDoc(doc));

            return rets;
        }

        /// <summary>
        /// Returns a list of documents denoted by hit documents, limited by field names.
        /// </summary>
        /// <param name="docs">A list of hit documents to be identified.</param>
        /// <param name="fieldnames">The names of the fields associated with the document.</param>
        /// <returns>A list of documents denoted by <paramref name="docs"/> and limited by <paramref name="fieldnames"/>.</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<Syrenor.Documents.Document> SelectDoc(HitDoc[] docs, string[] fieldnames)
        {
            List<Syrenor.Documents.Document> rets = new List<Syrenor.Documents.Document>();
            foreach (HitDoc doc in docs)
                rets.Add(SelectDoc(doc, fieldnames));

            return rets;
        }

        /// <summary>
        /// Returns a document denoted by a document ID.
        /// </summary>
        /// <param name="docId">A document ID to be identified.</param>
        /// <returns>A document denoted by <paramref name="docId"/>.</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public Syrenor.Documents.Document SelectDoc(int docId)
        {
            // Plain document IDs are not unique across several searchers, so the ID-based lookups
            // are not supported.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns a document denoted by a document ID, limited by field names.
        /// </summary>
        /// <param name="docId">A document ID to be identified.</param>
        /// <param name="fieldnames">The names of the fields associated with the document.</param>
        /// <returns>A document denoted by <paramref name="docId"/> and limited by <paramref name="fieldnames"/>.</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public Syrenor.Documents.Document SelectDoc(int docId, string[] fieldnames)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns a list of documents denoted by document IDs.
        /// </summary>
        /// <param name="docIds">A list of document IDs to be identified.</param>
        /// <returns>A list of documents denoted by <paramref name="docIds"/>.</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<Syrenor.Documents.Document> SelectDoc(int[] docIds)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns a list of documents denoted by document IDs.
        /// </summary>
        /// <param name="docIds">A list of document IDs to be identified.</param>
        /// <param name="fieldnames">The names of the fields associated with the document.</param>
        /// <returns>A list of documents denoted by <paramref name="docIds"/> and limited by <paramref name="fieldnames"/>.</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<Syrenor.Documents.Document> SelectDoc(int[] docIds, string[] fieldnames)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns a list of fields for documents.
        /// </summary>
        /// <param name="docIds">A list of document IDs to be identified.</param>
        /// <param name="fieldName">A field name to be identified</param>
        /// <returns>A list of fields.</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<Syrenor.Documents.Field> SelectField(int[] docIds, string fieldName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns a list of fields for documents.
        /// </summary>
        /// <param name="docs">A list of documents to be identified.</param>
        /// <param name="fieldName">A field name to be identified</param>
        /// <returns>A list of fields.</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<Syrenor.Documents.Field> SelectField(HitDoc[] docs, string fieldName)
        {
            List<Syrenor.Documents.Field> f = new List<Syrenor.Documents.Field>();
            foreach (HitDoc doc in docs)
                f.Add(SelectField(doc, fieldName));

            return f;
        }

        /// <summary>
        /// Returns a field for a document.
        /// </summary>
        /// <param name="docId">A document IDs to be identified.</param>
        /// <param name="fieldname">A field name to be identified</param>
        /// <returns>A field.</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public Syrenor.Documents.Field SelectField(int docId, string fieldname)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns a field for a document.
        /// </summary>
        /// <param name="doc">A document to be identified.</param>
        /// <param name="fieldname">A field name to be identified</param>
        /// <returns>A field.</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public Syrenor.Documents.Field SelectField(HitDoc doc, string fieldname)
        {
            if (!(doc is MultiSearchHitDoc))
                throw new Exception("doc is not a MultiSearchHitDoc type.");

            return doc.Searcher.SelectField(doc, fieldname);
        }

        /// <summary>
        /// Closes all associated files.
        /// </summary>
        public void Dispose()
        {
            // Each searcher is disposed in sorted order, and an exception from one stops the rest.
            foreach (ISearcher s in searchers)
                s.Dispose();
        }
    }
}
