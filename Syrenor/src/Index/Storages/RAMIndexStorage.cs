/*
 * Provides an index storage whose parts all live in process memory: the document list, per-field
 * keyword indexes, per-field sequences with their reverse lookups, two sorted key lists and the
 * set of deleted ids. OpenOrCreate builds a fresh, empty instance of each part, so it must run
 * before any part is used. The field collections create a sub-index the first time a name is asked
 * for and return that same instance on later calls. Nothing is written anywhere, and Save does
 * nothing, so all data is lost when the storage object goes away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Syrenor.Documents;
using Syrenor.Helpers;

namespace Syrenor.Index.Storages
{
        class RAMIndexStorage : IIndexStorage
    {
        #region IIndexStorage Members
        public IDocMainList DocMainList
        {
            get;
            set;
        }

        public IFieldIndexCollection FieldIndexCollection
        {
            get;
            set;
        }

        public IFieldSeqCollection FieldSeqCollection
        {
            get;
            set;
        }

        public IFieldSeqReversedIndexCollection FieldSeqReversedIndexCollection
        {
            get;
            set;
        }

        public IOrderedKeyList OrderedKeyList
        {
            get;
            private set;
        }

        public IInvertedKeyList InvertedKeyList
        {
            get;
            private set;
        }

        public IDeletedDocIdSet DeletedDocIdSet
        {
            get;
            private set;
        }
        /// <summary>
        /// Every call replaces all seven parts with new empty ones, so calling it again discards
        /// everything stored so far.
        /// </summary>
        public void OpenOrCreate()
        {
            Measure perf = new Measure();
            {
                DocMainList = new RAMDocMainList();
                FieldIndexCollection = new RAMFieldIndexCollection();
                FieldSeqCollection = new RAMFieldSeqCollection();
                FieldSeqReversedIndexCollection = new RAMFieldSeqReversedIndexCollection();
                OrderedKeyList = new RAMOrderedKeyList();
                InvertedKeyList = new RAMInvertedKeyList();
                DeletedDocIdSet = new RAMDeletedDocIdSet();
            }
            perf.LogDuration();
        }

        /// <summary>
        /// There is nothing to persist, so the method returns at once.
        /// </summary>
        public void Save()
        {
            return;
        }
        #endregion
    }




    /// <summary>
    /// Holds documents in the order they were added, so a document's position is its index in the
    /// list.
    /// </summary>
    class RAMDocMainList : IDocMainList
    {
        List<Document> __innerList = new List<Document>();

        #region IDocMainList Members

        public int Count
        {
            get { return __innerList.Count; }
        }

        public System.Collections.IList InnerList
        {
            get { return __innerList; }
        }

        /// <summary>
        /// Throws InvalidOperationException when the list is empty, as Enumerable.Last does.
        /// </summary>
        public Document Last()
        {
            Measure perf = new Measure();
            var result = __innerList.Last();
            perf.LogDuration();
            return result;
        }

        public Document First()
        {
            Measure perf = new Measure();
            var result = __innerList.First();
            perf.LogDuration();
            return result;
        }

        /// <summary>
        /// The index is a plain list index; a value outside 0..Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Document Single(int index)
        {
            Measure perf = new Measure();
            var result = __innerList[index];
            perf.LogDuration();
            return result;
        }

        /// <summary>
        /// Returns a copied slice. With the defaults it returns every document. With 5 documents,
        /// Take(3) returns those at indexes 3 and 4, and a start past the end returns an empty
        /// list.
        /// </summary>
        public List<Document> Take(int start = 0, int length = Int32.MaxValue)
        {
            Measure perf = new Measure();
            var result = __innerList.Skip(start).Take(length).ToList();
            perf.LogDuration();
            return result;
        }

        public void Add(Document doc)
        {
            Measure perf = new Measure();
            __innerList.Add(doc);
            perf.LogDuration();
        }
        #endregion
    }

    class RAMFieldIndexCollection : IFieldIndexCollection
    {
        Dictionary<string, IFieldIndex> __innerList = new Dictionary<string, IFieldIndex>();

        /// <summary>
        /// A snapshot copy of the names created so far, in dictionary order.
        /// </summary>
        public List<String> FieldNames
        {
            get
            {
                return __innerList.Keys.ToList();
            }
        }

        #region IFieldIndexCollection Members
        /// <summary>
        /// Creates an empty RAMFieldIndex the first time a field is asked for; later calls with the
        /// same name return that same instance.
        /// </summary>
        public IFieldIndex OpenOrCreate(string fieldName)
        {
            Measure perf = new Measure();
            if (__innerList.ContainsKey(fieldName) == false)
                __innerList.Add(fieldName, new RAMFieldIndex());
            var result = __innerList[fieldName];
            perf.LogDuration();
            return result;
        }
        #endregion


    }

    class RAMFieldSeqCollection : IFieldSeqCollection
    {
        Dictionary<string, IFieldSeq> __innerList = new Dictionary<string, IFieldSeq>();
        #region IFieldSeqCollection Members
        public List<String> FieldNames
        {
            get
            {
                return __innerList.Keys.ToList();
            }
        }

        /// <summary>
        /// Adds a RAMFieldSeq the first time a field name appears and returns the stored one on
        /// every call after that.
        /// </summary>
        public IFieldSeq OpenOrCreate(string fieldName)
        {
            Measure perf = new Measure();
            if (__innerList.ContainsKey(fieldName) == false)
                __innerList.Add(fieldName, new RAMFieldSeq());
            var result = __innerList[fieldName];
            perf.LogDuration();
            return result;
        }
        #endregion
    }

    class RAMFieldSeqReversedIndexCollection : IFieldSeqReversedIndexCollection
    {
        Dictionary<string, IFieldSeqReversedIndex> __innerList = new Dictionary<string, IFieldSeqReversedIndex>();
        #region IFieldSeqReversedIndexCollection Members
        /// <summary>
        /// Gives each field name a single RAMFieldSeqReversedIndex, created lazily on its first
        /// request.
        /// </summary>
        public IFieldSeqReversedIndex OpenOrCreate(string fieldName)
        {
            Measure perf = new Measure();
            if (__innerList.ContainsKey(fieldName) == false)
                __innerList.Add(fieldName, new RAMFieldSeqReversedIndex());
            var result = __innerList[fieldName];
            perf.LogDuration();
            return result;
        }
        #endregion
    }

    class RAMFieldIndex : IFieldIndex
    {
        Dictionary<string, IFieldKeywordIndex> __innerList = new Dictionary<string, IFieldKeywordIndex>();
        #region IFieldIndex Members
        /// <summary>
        /// A live view of the dictionary keys, so it reflects keywords added after the view is
        /// taken.
        /// </summary>
        public System.Collections.Generic.ICollection<string> Keywords
        {
            get { return __innerList.Keys; }
        }

        public bool ContainsKey(string keyword)
        {
            return __innerList.ContainsKey(keyword);
        }

        /// <summary>
        /// A keyword maps to one RAMFieldKeywordIndex, created empty on first use and shared by
        /// every later call.
        /// </summary>
        public IFieldKeywordIndex OpenOrCreate(string keyword)
        {
            Measure perf = new Measure();
            if (__innerList.ContainsKey(keyword) == false)
                __innerList.Add(keyword, new RAMFieldKeywordIndex());
            var result = __innerList[keyword];
            perf.LogDuration();
            return result;
        }
        #endregion
    }

    /// <summary>
    /// Collects IndexDocInfo entries for one keyword in the order they were added.
    /// </summary>
    class RAMFieldKeywordIndex : IFieldKeywordIndex
    {
        List<IndexDocInfo> __innerList = new List<IndexDocInfo>();

        #region IFieldKeywordIndex Members
        public void Add(IndexDocInfo docInfo)
        {
            Measure perf = new Measure();
            __innerList.Add(docInfo);
            perf.LogDuration();
        }

        /// <summary>
        /// Copies a range out of the list. Take(2, 3) on 4 entries returns the entries at indexes 2
        /// and 3; the default arguments return all of them.
        /// </summary>
        public System.Collections.Generic.IList<IndexDocInfo> Take(int start = 0, int length = Int32.MaxValue)
        {
            Measure perf = new Measure();
            var result = (List<IndexDocInfo>)__innerList.Skip(start).Take(length).ToList();
            perf.LogDuration();
            return result;
        }

        /// <summary>
        /// Returns the default value for IndexDocInfo instead of throwing when no entry has been
        /// added.
        /// </summary>
        public IndexDocInfo LastBufferedDoc()
        {
            Measure perf = new Measure();
            var result = __innerList.LastOrDefault();
            perf.LogDuration();
            return result;
        }

        public int Count
        {
            get { return __innerList.Count; }
        }
        #endregion
    }

    class RAMFieldSeq : IFieldSeq
    {
        List<SeqDocInfo> __innerList = new List<SeqDocInfo>();

        #region IFieldSeq Members
        /// <summary>
        /// Positions run from 0 to Count; inserting at Count appends, and any other index throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Insert(int index, SeqDocInfo docInfo)
        {
            Measure perf = new Measure();
            __innerList.Insert(index, docInfo);
            perf.LogDuration();
        }

        public SeqDocInfo Single(int index)
        {
            Measure perf = new Measure();
            var result = __innerList[index];
            perf.LogDuration();
            return result;
        }

        public int Count
        {
            get { return __innerList.Count; }
        }

        /// <summary>
        /// Exposes the backing list itself, so changes made through it are seen by Single and
        /// Count.
        /// </summary>
        public System.Collections.IList InnerList
        {
            get { return __innerList; }
        }
        #endregion
    }

    /// <summary>
    /// Maps each docId, used as the list index, to an int value. Slots that have not been set read
    /// back as -1.
    /// </summary>
    class RAMFieldSeqReversedIndex : IFieldSeqReversedIndex
    {
        List<int> __innerList = new List<int>();
        #region IFieldSeqReversedIndex Members

        public int Count
        {
            get { return __innerList.Count; }
        }

        /// <summary>
        /// Only grows the list. With Count 2, IncreaseTo(5) adds three -1 entries and Count becomes
        /// 5; a size at or below Count changes nothing.
        /// </summary>
        public void IncreaseTo(int newSize)
        {
            Measure perf = new Measure();
            var currentSize = __innerList.Count;
            while (currentSize < newSize)
            {
                __innerList.Add(-1);
                currentSize++;
            }
            perf.LogDuration();
        }

        public int Single(int docId)
        {
            Measure perf = new Measure();
            var result = __innerList[docId];
            perf.LogDuration();
            return result;
        }

        /// <summary>
        /// The slot must already exist, so IncreaseTo has to cover docId first; otherwise the
        /// indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public void Set(int docId, int value)
        {
            Measure perf = new Measure();
            __innerList[docId] = value;
            perf.LogDuration();
        }
        #endregion
    }

    class RAMOrderedKeyList : IOrderedKeyList
    {
        List<String> __innerList = new List<string>();
        public RAMOrderedKeyList() { this.InnerList = new List<string>(); }

        #region IOrderedKeyList Members
        /// <summary>
        /// Adds the keyword at the index that BinarySearchHelper.GetItemIndex returns; nothing
        /// marks the list as modified because this store is never saved.
        /// </summary>
        public void Insert(string keyword)
        {
            Measure perf = new Measure();
            var index = BinarySearchHelper.GetItemIndex(this.InnerList, keyword);
            InnerList.Insert(index, keyword);
            perf.LogDuration();
            return;
        }

        public List<string> InnerList
        {
            get { return __innerList; }
            private set { __innerList = value; }
        }
        #endregion
    }

    class RAMInvertedKeyList : IInvertedKeyList
    {
        List<String> __innerList = new List<string>();
        public RAMInvertedKeyList() { this.InnerList = new List<string>(); }
        #region IInvertedKeyList Members
        /// <summary>
        /// Finds the insertion point with BinarySearchHelper.GetItemIndex and inserts there, so the
        /// list's order is whatever that index keeps.
        /// </summary>
        public void Insert(string keyword)
        {
            Measure perf = new Measure();
            var index = BinarySearchHelper.GetItemIndex(this.InnerList, keyword);
            InnerList.Insert(index, keyword);
            perf.LogDuration();
            return;
        }

        public List<string> InnerList
        {
            get { return __innerList; }
            private set { __innerList = value; }
        }
        #endregion
    }

    /// <summary>
    /// Holds deleted document ids only in memory; there is no Modified flag and no Save.
    /// </summary>
    class RAMDeletedDocIdSet : IDeletedDocIdSet
    {        
        #region Properties
        HashSet<int> __innerSet;

        public HashSet<int> InnerSet
        {
            get { return __innerSet; }
            set { __innerSet = value; }
        }
        #endregion

        public RAMDeletedDocIdSet() { this.InnerSet = new HashSet<int>(); }

        #region IDeletedDocIdSet Members
        public bool Contains(int docId)
        {
            Measure perf = new Measure();
            var result = InnerSet.Contains(docId);
            perf.LogDuration();
            return result;
        }

        /// <summary>
        /// Adding an id that is already present leaves the set unchanged, and so does removing an
        /// id that is absent.
        /// </summary>
        public void Add(int docId)
        {
            Measure perf = new Measure();
            InnerSet.Add(docId);
            perf.LogDuration();
        }

        public void Remove(int docId)
        {
            Measure perf = new Measure();
            InnerSet.Remove(docId);
            perf.LogDuration();
        }

        public void Clear()
        {
            Measure perf = new Measure();
            InnerSet.Clear();
            perf.LogDuration();
        }


        #endregion
    }
}
