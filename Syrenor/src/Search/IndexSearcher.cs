/*
 * Answers queries against an IQueriable index and fetches stored documents and fields, exposing
 * many of these members as JSON web operations. String queries are tokenized by the ANTLR-built
 * QueryLexer and parsed by QueryParser into a Query tree. That tree goes to the full-argument
 * Search, which dispatches on query type under a lock on this instance, inverts the hits for NOT
 * queries, then scores, sorts, filters and truncates them. Boolean queries recurse through Search
 * for each side and merge the two hit lists with AND or OR. The shorter overloads fill in defaults
 * and end in one of the two full-argument methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;
using Antlr.Runtime;
using Syrenor.Analysis;
using Syrenor.Documents;
using Syrenor.Documents.Formatters;
using Syrenor.Helpers;
using Syrenor.Index;
using Syrenor.Search.Parsers;

namespace Syrenor.Search
{
    [ServiceBehavior(Namespace = "http://zendarel.example/zendarel/Search")]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [JavascriptCallbackBehavior(UrlParameterName = "callback")]
    internal class IndexSearcher : MarshalByRefObject, ISearcher
    {
        /// <summary>
        /// Used as the "no limit" result count; a negative count passed to the main Search is also
        /// replaced by this value.
        /// </summary>
        public const int RESULTCOUNT = Int32.MaxValue;

        /// <summary>
        /// Passed straight through from the index on each read; nothing is cached here.
        /// </summary>
        public int DocCount
        {
            [WebGet(RequestFormat = WebMessageFormat.Json)]
            get { return _indexer.DocCount; }
        }

        /// <summary>
        /// The only state of the searcher; every search and lookup goes through it, and Dispose
        /// sets it to null.
        /// </summary>
        protected IQueriable _indexer;

        public IndexSearcher(IQueriable indexer)
        {
            _indexer = indexer;
        }

        public virtual Hits Search(Query query)
        {
            return Search(query, RESULTCOUNT);
        }

        public virtual Hits Search(Query query, IHitsScorer scorer)
        {
            return Search(query, scorer, RESULTCOUNT);
        }

        public virtual Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter)
        {
            return Search(query, scorer, filter, RESULTCOUNT);
        }

        public virtual Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
        {
            return Search(query, scorer, filter, sorter, RESULTCOUNT);
        }

        public virtual Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, int resultCount)
        {
            // Unlike the overloads that end here with ScoreSorter, the four-argument overload
            // above passes its sorter on unchanged, so a null sorter there means no sorting.
            return Search(query, scorer, filter, new ScoreSorter(), resultCount);
        }

        public virtual Hits Search(Query query, int resultCount)
        {
            // The plain query path scores with a fresh DefaultScorer and sorts by score; it uses
            // no filter.
            return Search(query, new DefaultScorer(), null, new ScoreSorter(), resultCount);
        }

        public virtual Hits Search(Query query, IHitsScorer scorer, int resultCount)
        {
            return Search(query, scorer, null, new ScoreSorter(), resultCount);
        }

        /// <summary>
        /// Central pipeline: dispatch to a per-type search, invert for NOT, then score, sort,
        /// filter and truncate, in that order. SearchTime covers the whole pipeline, including the
        /// recursive sub-searches of boolean queries.
        /// </summary>
        public virtual Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
        {
            DateTime start = DateTime.Now;
            if (resultCount < 0)
                resultCount = RESULTCOUNT;

            Hits result = null;
            // The lock covers only the index reads. BooleanSearch re-enters Search on the same
            // thread, and Monitor locks are re-entrant, so nested queries take the same lock again
            // without blocking.
            lock (this)
            {
                // do search
                if (query is BooleanQuery)
                    result = BooleanSearch(query as BooleanQuery, scorer);
                else if (query is TermQuery)
                    result = TermSearch(query as TermQuery);
                else if (query is RangeQuery)
                    result = RangeSearch(query as RangeQuery);
                else if (query is PrefixQuery)
                    result = PrefixSearch(query as PrefixQuery);
                else if (query is PostfixQuery)
                    result = PostfixSearch(query as PostfixQuery);
                else if (query is WildcardQuery)
                    result = WildcardSearch(query as WildcardQuery);
                else if (query is RegexQuery)
                    result = RegexSearch(query as RegexQuery);
                else
                    throw new ArgumentException("Unknow query type.");
            }

            // Inversion runs before scoring, so the scorer and sorter see the complement set,
            // where each doc starts with score 1.
            if (query.IsNOT)
            {
                result = ReverseSearchResult(result);
            }

            // OriginalCount keeps the size after NOT inversion but before filtering and
            // truncation, so callers can see how many docs matched in total.
            result.OriginalCount = result.Count;

            // do score
            if (scorer != null)
            {
                scorer.Score(result, query);
            }

            if (sorter != null)
            {
                sorter.Sort(result);
            }
            // Capacity is taken from the count after scoring and sorting but before the filter may
            // drop entries.
            result.Capacity = result.Count;

            // do filter
            if (filter != null)
            {
                filter.Filter(result);
            }

            // Truncation keeps the first resultCount hits in sorted order; for example, 25 hits
            // with resultCount 10 remove 15 entries starting at index 10.
            if (result.Count > resultCount)
            {
                result.HitDocs.RemoveRange(resultCount, result.Count - resultCount);
            }
            result.SearchTime = DateTime.Now - start;
            return result;
        }

        /// <summary>
        /// With only a query string this path passes a null analyzer and, through the chained
        /// overloads, a null scorer, so the hits are sorted by ScoreSorter but no scorer runs.
        /// </summary>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public virtual Hits Search(string queryString)
        {
            return Search(queryString, null);
        }

        public virtual Hits Search(string queryString, IAnalyzer analyzer)
        {
            return Search(queryString, analyzer, null);
        }

        /// <summary>
        /// The trailing null binds to the IHitsSorter overload, not the int one, so this path uses
        /// no sorter and no count limit.
        /// </summary>
        public virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter)
        {
            return Search(queryString, analyzer, scorer, filter, null);
        }

        public virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, int resultCount)
        {
            return Search(queryString, analyzer, scorer, filter, new ScoreSorter(), resultCount);
        }

        public virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
        {
            return Search(queryString, analyzer, scorer, filter, sorter, RESULTCOUNT);
        }

        /// <summary>
        /// Builds a fresh lexer, token stream and parser for each call, so no parser state carries
        /// over between queries.
        /// </summary>
        public virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
        {
            ICharStream input = new ANTLRStringStream(queryString);
            QueryLexer lexer = new QueryLexer(input);
            CommonTokenStream tokens = new CommonTokenStream(lexer);
            QueryParser parser = new QueryParser(tokens);
            // The parser is given the first document in the index as a sample, read under the
            // searcher lock, together with the analyzer, which may be null.
            parser.SampleDoc = SelectDoc();
            parser.Analyzer = analyzer;
            // The value of the query rule is the root Query of the parsed tree, which then runs
            // through the same pipeline as a prebuilt query.
            QueryParser.query_return result = parser.query();
            return Search(result.value, scorer, filter, sorter, resultCount);
        }

        public virtual Hits Search(string queryString, IAnalyzer analyzer, int resultCount)
        {
            return Search(queryString, analyzer, null, resultCount);
        }

        public virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer)
        {
            return Search(queryString, analyzer, scorer, RESULTCOUNT);
        }      

        public virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, int resultCount)
        {
            return Search(queryString, analyzer, scorer, null, resultCount);
        }

        /// <summary>
        /// Each side goes through the full Search with the same scorer but no filter or sorter.
        /// Each side is therefore NOT-inverted and scored on its own, and nested BooleanQuery nodes
        /// recurse. MergeResult then sorts both lists itself before combining them.
        /// </summary>
        protected virtual Hits BooleanSearch(BooleanQuery query, IHitsScorer scorer, int resultCount)
        {
            Query A = query.A;
            Query B = query.B;
            QueryOperationType op = query.OP;
            Hits resultA = Search(A, scorer, null, null, resultCount);
            Hits resultB = Search(B, scorer, null, null, resultCount);
            return MergeResult(resultA, resultB, op, query.Boost);
        }

        protected virtual Hits BooleanSearch(BooleanQuery query, IHitsScorer scorer)
        {
            return BooleanSearch(query, scorer, RESULTCOUNT);
        }

        /// <summary>
        /// The term value is turned into a string with ToString before lookup, and the index
        /// applies the count limit.
        /// </summary>
        protected virtual Hits TermSearch(TermQuery query, int resultCount)
        {
            Hits result = new Hits();
            string field = query.QueryTerm.FieldName;
            string term = query.QueryTerm.Value.ToString();

            List<IndexDocInfo> docInfos = _indexer.SelectIndex(field, term, resultCount);
            foreach (var info in docInfos)
            {
                result.HitDocs.Add(new HitDoc(info, this));
            }
            // Tags every position with this result's hash code before any merge moves positions
            // between results.
            constructHashCode(result);
            return result;
        }

        protected virtual Hits TermSearch(TermQuery query)
        {
            return TermSearch(query, RESULTCOUNT);
        }

        /// <summary>
        /// The field name comes from MinTerm only. The index is asked for entries between min and
        /// max in the direction given by query.Asc and limited by query.Length.
        /// </summary>
        protected virtual Hits RangeSearch(RangeQuery query, int resultCount)
        {
            Hits result = new Hits();
            string field = query.MinTerm.FieldName;
            object min = query.MinTerm.Value;
            object max = query.MaxTerm.Value;

            List<SeqDocInfo> docInfos = _indexer.SelectSequence(field, min, max, query.Asc, query.Length);
            foreach (var docInfo in docInfos)
            {
                // SortableHitDoc keeps the field value from the sequence entry alongside the hit,
                // so the value travels with it.
                result.HitDocs.Add(new SortableHitDoc(docInfo, this, field, docInfo.Value));
            }
            constructHashCode(result);
            return result;
        }

        protected virtual Hits RangeSearch(RangeQuery query)
        {
            return RangeSearch(query, RESULTCOUNT);
        }

        /// <summary>
        /// Expands the prefix into the matching keywords, then runs one index lookup per keyword,
        /// each limited to resultCount. The combined list can therefore hold more than resultCount
        /// entries before de-duplication.
        /// </summary>
        protected virtual Hits PrefixSearch(PrefixQuery query, int resultCount)
        {
            Hits result = new Hits();
            string field = query.QueryTerm.FieldName;
            string term = query.QueryTerm.Value.ToString();

            List<string> keywords = _indexer.SelectPrefixKeyword(term);

            List<IndexDocInfo> infos = new List<IndexDocInfo>();
            foreach (var key in keywords)
            {
                infos.AddRange(_indexer.SelectIndex(field, key, resultCount));
            }

            // Keeps only the first entry seen for each DocId. If doc 7 matches both "car" and
            // "cart", only the hit built from the "car" lookup is kept, with that lookup's
            // positions.
            Hashtable hashtable = new Hashtable();
            foreach (var info in infos)
            {
                if (hashtable.ContainsKey(info.DocId))
                    continue;
                result.HitDocs.Add(new HitDoc(info, this));
                hashtable.Add(info.DocId, null);
            }           
            constructHashCode(result);
            return result;
        }

        protected virtual Hits PrefixSearch(PrefixQuery query)
        {
            return PrefixSearch(query, RESULTCOUNT);
        }

        /// <summary>
        /// Same expand, look up and de-duplicate steps as PrefixSearch, with keywords chosen by
        /// suffix.
        /// </summary>
        protected virtual Hits PostfixSearch(PostfixQuery query, int resultCount)
        {
            Hits result = new Hits();
            string field = query.QueryTerm.FieldName;
            string term = query.QueryTerm.Value.ToString();

            List<string> keywords = _indexer.SelectPostfixKeyword(term);

            List<IndexDocInfo> infos = new List<IndexDocInfo>();
            foreach (var key in keywords)
            {
                infos.AddRange(_indexer.SelectIndex(field, key, resultCount));
            }

            Hashtable hashtable = new Hashtable();
            foreach (var info in infos)
            {
                if (hashtable.ContainsKey(info.DocId))
                    continue;
                result.HitDocs.Add(new HitDoc(info, this));
                hashtable.Add(info.DocId, null);
            }
            constructHashCode(result);
            return result;
        }

        protected virtual Hits PostfixSearch(PostfixQuery query)
        {
            return PostfixSearch(query, RESULTCOUNT);
        }

        /// <summary>
        /// Same steps as PrefixSearch, with keywords chosen by the wildcard pattern through the
        /// index.
        /// </summary>
        protected virtual Hits WildcardSearch(WildcardQuery query, int resultCount)
        {
            Hits result = new Hits();
            string field = query.QueryTerm.FieldName;
            string term = query.QueryTerm.Value.ToString();

            List<string> keywords = _indexer.SelectWildcardKeyword(term);

            List<IndexDocInfo> infos = new List<IndexDocInfo>();
            foreach (var key in keywords)
            {
                infos.AddRange(_indexer.SelectIndex(field, key, resultCount));
            }

            Hashtable hashtable = new Hashtable();
            foreach (var info in infos)
            {
                if (hashtable.ContainsKey(info.DocId))
                    continue;
                result.HitDocs.Add(new HitDoc(info, this));
                hashtable.Add(info.DocId, null);
            }
            constructHashCode(result);
            return result;
        }

        protected virtual Hits WildcardSearch(WildcardQuery query)
        {
            return WildcardSearch(query, RESULTCOUNT);
        }

        /// <summary>
        /// Same steps as PrefixSearch, with keywords chosen by matching the pattern and the query's
        /// RegexOptions against the index's keywords.
        /// </summary>
        protected virtual Hits RegexSearch(RegexQuery query, int resultCount)
        {
            Hits result = new Hits();
            string field = query.QueryTerm.FieldName;
            string pattern = query.QueryTerm.Value.ToString();
            RegexOptions options = query.Options;

            List<string> keywords = _indexer.SelectRegexKeyword(pattern, options);

            List<IndexDocInfo> infos = new List<IndexDocInfo>();
            foreach (var key in keywords)
            {
                infos.AddRange(_indexer.SelectIndex(field, key, resultCount));
            }

            Hashtable hashtable = new Hashtable();
            foreach (var info in infos)
            {
                if (hashtable.ContainsKey(info.DocId))
                    continue;
                result.HitDocs.Add(new HitDoc(info, this));
                hashtable.Add(info.DocId, null);
            }
            constructHashCode(result);
            return result;
        }

        protected virtual Hits RegexSearch(RegexQuery query)
        {
            return RegexSearch(query, RESULTCOUNT);
        }

        /// <summary>
        /// Sorts both inputs in place with HitDoc's own comparison, because the binary searches
        /// below need that order. On equal counts a is taken as the smaller list. The result reuses
        /// and changes the HitDoc objects of the inputs rather than copying them.
        /// </summary>
        protected virtual Hits MergeResult(Hits a, Hits b, QueryOperationType op, float queryBoost)
        {
            a.HitDocs.Sort();
            b.HitDocs.Sort();
            Hits small = (a.HitDocs.Count > b.HitDocs.Count) ? b : a;
            Hits large = (small == a) ? b : a;
            Hits results;
            switch (op)
            {
                case QueryOperationType.AND:
                {
                    // AND keeps only docs found in both lists. Positions are joined and re-sorted,
                    // scores multiply (0.5 and 0.4 give 0.2), and boost is multiplied by the other
                    // side's boost and by the query boost.
                    results = new Hits(small.Count);
                    foreach (var hitA in small.HitDocs)
                    {
                        int index;
                        if ((index = large.HitDocs.BinarySearch(hitA)) >= 0)
                        {
                            hitA.Positions.AddRange(large.HitDocs[index].Positions);
                            hitA.Positions.Sort();
                            hitA.Score *= large.HitDocs[index].Score;
                            hitA.Boost *= large.HitDocs[index].Boost;
                            hitA.Boost *= queryBoost;
                            results.HitDocs.Add(hitA);
                        }
                    }
                    break;
                }
                case QueryOperationType.OR:
                {
                    // Pre-sized to the combined count, which is the largest the OR result can
                    // become.
                    results = new Hits(large.Count + small.Count);
                    results.HitDocs.AddRange(large.HitDocs);
                    foreach (var hitA in small.HitDocs)
                    {
                        int index;

                        // A doc present on both sides keeps the large side's HitDoc and boost. The
                        // two scores add (0.5 and 0.4 give 0.9) and the positions are joined and
                        // re-sorted.
                        if ((index = results.HitDocs.BinarySearch(hitA)) >= 0)
                        {
                            results.HitDocs[index].Positions.AddRange(hitA.Positions);
                            results.HitDocs[index].Positions.Sort();
                            results.HitDocs[index].Score += hitA.Score;
                        }
                        else
                        {
                            // New docs are inserted at their sorted position rather than appended,
                            // so later BinarySearch calls in this loop still see an ordered list.
                            int insertIndex = BinarySearchHelper.GetItemIndex(results.HitDocs, hitA);
                            results.HitDocs.Insert(insertIndex, hitA);
                        }
                    }
                    // In OR every hit, merged or not, gets the query boost once, after merging.
                    foreach (var hit in results.HitDocs)
                        hit.Boost *= queryBoost;
                    break;
                }
                default: throw new ArgumentException("Unknow operation type.");
            }


            // Frees spare capacity left by the pre-sized list, since AND and OR usually keep fewer
            // hits than were reserved.
            results.HitDocs.TrimExcess();
            return results;
        }

        /// <summary>
        /// Stamps each position with the hash code of the Hits object that produced it. Positions
        /// copied across by MergeResult keep the stamp of their source result.
        /// </summary>
        void constructHashCode(Hits result)
        {
            int code = result.GetHashCode();
            foreach (var doc in result.HitDocs)
            {
                foreach (var pos in doc.Positions)
                {
                    pos.HitsCode = code;
                }
            }
        }

        #region NOT
        private Hits ReverseSearchResult(Hits hits)
        {
            return ReverseSearchResult(hits, RESULTCOUNT);
        }

        /// <summary>
        /// Builds the complement over doc ids 0 to MaxDocId minus 1, stopping once resultCount docs
        /// are collected. For example, MaxDocId 5 with hits {1, 3} gives {0, 2, 4}, each with score
        /// 1. The input is sorted first because the probe relies on BinarySearch, which needs
        /// HitDoc comparison to match on the doc id alone.
        /// </summary>
        private Hits ReverseSearchResult(Hits hits, int resultCount)
        {
            hits.HitDocs.Sort();
            Hits result = new Hits();
            int docId = 0;
            while (docId < _indexer.MaxDocId)
            {
                if (result.HitDocs.Count >= resultCount)
                {
                    break;
                }
                HitDoc doc = new HitDoc(docId, 1f, this);
                if (hits.HitDocs.BinarySearch(doc) < 0)
                {
                    result.HitDocs.Add(doc);
                }
                docId++;
            }
            return result;
        }
        #endregion

        #region SelectDoc
        /// <summary>
        /// Returns the first document in the index under the lock; the string Search uses it as the
        /// parser's sample document.
        /// </summary>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public virtual Document SelectDoc()
        {
            lock (this)
            {
                return _indexer.SelectFirstDoc();
            }
        }

        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public virtual Document SelectDoc(HitDoc doc)
        {
            return SelectDoc(doc.DocId);
        }

        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public virtual Document SelectDoc(HitDoc doc, params string[] fieldnames)
        {
            return SelectDoc(doc.DocId, fieldnames);
        }

        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public virtual List<Document> SelectDoc(HitDoc[] docs)
        {
            List<Document> result = new List<Document>();
            foreach (var doc in docs)
            {
                result.Add(SelectDoc(doc.DocId));
            }
            return result;
        }

        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public virtual List<Document> SelectDoc(HitDoc[] docs, params string[] fieldnames)
        {
            List<Document> result = new List<Document>();
            foreach (var doc in docs)
            {
                result.Add(SelectDoc(doc, fieldnames));
            }
            return result;
        }

        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public virtual Document SelectDoc(int docId)
        {
            Document doc;
            lock (this)
            {
                doc = _indexer.SelectDoc(docId);
            }
            return doc;
        }

        /// <summary>
        /// Builds a PartialDocumentFormatter from the requested names, and the index applies it
        /// while reading the document under the lock.
        /// </summary>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public virtual Document SelectDoc(int docId, params string[] fieldnames)
        {
            IFormatter formatter = new PartialDocumentFormatter(fieldnames);
            lock (this)
            {
                return _indexer.SelectDoc(docId, formatter);
            }
        }

        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public virtual List<Document> SelectDoc(int[] docIds)
        {
            List<Document> documents = new List<Document>();
            foreach (var docId in docIds)
            {
                documents.Add(SelectDoc(docId));
            }
            return documents;
        }

        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public virtual List<Document> SelectDoc(int[] docIds, params string[] fieldnames)
        {
            List<Document> documents = new List<Document>();
            foreach (var docId in docIds)
            {
                documents.Add(SelectDoc(docId, fieldnames));
            }
            return documents;
        }
        #endregion

        #region SelectField
        /// <summary>
        /// Tries the field's sequence entry first and builds a Field from its stored value. Only
        /// when no entry exists does it load the whole document and take the field from it. Neither
        /// read takes the searcher lock.
        /// </summary>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public virtual Field SelectField(int docId, string fieldname)
        {
            SeqDocInfo doc = _indexer.SelectSequence(fieldname, docId);
            if (doc == null)
            {
                Document document = _indexer.SelectDoc(docId);
                return document.GetField(fieldname);
            }
            return new Field(fieldname, doc.Value);
        }

        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public virtual List<Field> SelectField(int[] docIds, string fieldname)
        {
            List<Field> fields = new List<Field>();
            foreach (var docId in docIds)
            {
                fields.Add(SelectField(docId, fieldname));
            }
            return fields;
        }

        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public virtual Field SelectField(HitDoc doc, string fieldname)
        {
            return SelectField(doc.DocId, fieldname);
        }

        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public virtual List<Field> SelectField(HitDoc[] docs, string fieldname)
        {
            List<Field> fields = new List<Field>();
            foreach (var doc in docs)
            {
                fields.Add(SelectField(doc, fieldname));
            }
            return fields;
        }
        #endregion

        /// <summary>
        /// Only drops the reference to the index; nothing on the index itself is called or closed
        /// here.
        /// </summary>
        public virtual void Dispose()
        {
            _indexer = null;
        }
    }
}
