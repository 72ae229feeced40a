/*
 * Represents one search hit: a document id, term positions, boost and score, plus the searcher
 * that produced it. GetDoc asks that searcher for the document on first use and caches it under a
 * lock on the instance. Equality, hashing and ordering use DocId alone. DocId, Positions, Boost
 * and Score are the data contract members; the searcher and the cached document are not, so a hit
 * rebuilt by a data contract serializer has no searcher to load from.
 */
using System;
using System.Collections.Generic;
using Syrenor.Index;
using Syrenor.Documents;
using System.Runtime.Serialization;

namespace Syrenor.Search
{
    [Serializable]
    [DataContract(Namespace = "http://indexlib.example/zendarel/Search")]
    class HitDoc : IComparable
    {
        internal ISearcher Searcher
        {
            get { return _searcher; }
            set { _searcher = value; }
        }

        private ISearcher _searcher;

        private int _docId;
        [DataMember]
        public int DocId
        {
            get { return _docId; }
            // The private setter lets the data contract serializer restore the value on read.
            private set { _docId = value; }
        }

        private List<Position> _positions;
        [DataMember]
        public List<Position> Positions
        {
            get { return _positions; }
            private set { _positions = value; }
        }

        [DataMember]
        public float Boost
        {
            get { return _boost; }
            set { _boost = value; }
        }

        [DataMember]
        public float Score
        {
            get { return _score; }
            set { _score = value; }
        }

        /// <summary>
        /// Starts with an empty position list, and the chain sets the score to 1.
        /// </summary>
        public HitDoc(int docId, float boost, ISearcher searcher)
            : this(docId, new List<Position>(), boost, searcher)
        { }

        public HitDoc(int docId, List<Position> positions, float boost, ISearcher searcher)
            : this(docId, positions, boost, 1f, searcher)
        { }

        /// <summary>
        /// Every constructor assigns _boost, so this initializer never shows. Hits built from
        /// IndexDocInfo or SeqDocInfo start with score 0, while the chained constructors give 1.
        /// </summary>
        private float _boost = 1f;
        private float _score;

        public HitDoc(int docId, List<Position> positions, float boost, float score, ISearcher searcher)
        {
            _docId = docId;
            // The list is copied, so later changes to the caller's list do not alter this hit; the
            // Position items themselves are shared.
            _positions = new List<Position>(positions);
            _boost = boost;
            _score = score;
            _searcher = searcher;
        }

        /// <summary>
        /// Copies the id, positions, boost, score and searcher, but not the cached document, so the
        /// copy loads it again on first GetDoc.
        /// </summary>
        public HitDoc(HitDoc docInfo)
            : this(docInfo.DocId, docInfo.Positions, docInfo.Boost, docInfo.Score, docInfo.Searcher)
        { }

        public HitDoc(IndexDocInfo docInfo, ISearcher searcher)
        {
            _docId = docInfo.DocId;
            _positions = new List<Position>(docInfo.Positions);
            _boost = docInfo.Boost;
            _searcher = searcher;
        }

        /// <summary>
        /// A SeqDocInfo supplies no positions here, so the hit gets an empty list.
        /// </summary>
        public HitDoc(SeqDocInfo docInfo, ISearcher searcher)
        {
            _docId = docInfo.DocId;
            _positions = new List<Position>();
            _boost = docInfo.Boost;
            _searcher = searcher;
        }

        public virtual Document GetDoc()
        {
            // Locking the instance lets concurrent callers trigger only one load, and all of them
            // get the same Document.
            lock (this)
            {
                if (_doc == null)
                    _doc = _searcher.SelectDoc(this);
                return _doc;
            }
        }

        /// <summary>
        /// Passing reload as true always fetches a fresh document and replaces the cached one.
        /// </summary>
        public virtual Document GetDoc(bool reload)
        {
            lock (this)
            {
                if (_doc == null || reload)
                    _doc = _searcher.SelectDoc(this);
                return _doc;
            }
        }

        public virtual Document GetDoc(params string[] fieldnames)
        {
            lock (this)
            {
                // A document already cached is returned as is, even if it was loaded with other
                // field names. A partial document cached here is likewise what the parameterless
                // GetDoc returns.
                if (_doc == null)
                    _doc = _searcher.SelectDoc(this, fieldnames);
                return _doc;
            }
        }

        public virtual Document GetDoc(bool reload, params string[] fieldnames)
        {
            lock (this)
            {
                if (_doc == null || reload)
                    _doc = _searcher.SelectDoc(this, fieldnames);
                return _doc;
            }
        }

        /// <summary>
        /// Only DocId counts, so hits with the same id from different searchers compare equal;
        /// MultiSearchHitDoc does not override this, and its IndexId is ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            HitDoc other = obj as HitDoc;
            return other != null && DocId == other.DocId;
        }

        public override int GetHashCode()
        {
            return DocId.GetHashCode();
        }
        Document _doc;

        #region IComparable Members

        /// <summary>
        /// Orders by ascending DocId and ignores the score. obj must be a HitDoc, or the cast gives
        /// null and this throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            return DocId.CompareTo((obj as HitDoc).DocId);
        }

        #endregion
    }
}
