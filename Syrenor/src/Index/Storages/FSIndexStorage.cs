/*
 * Opens the on-disk parts of a server full-text index, each kept in its own subdirectory under one
 * data path, and saves them together. FSIndexStorage builds seven stores in OpenOrCreate and
 * exposes them through properties; Save then persists each in turn, so OpenOrCreate has to run
 * first or Save meets null properties. FSDocMainList keeps documents in a BigList serialized with
 * DocumentFormatter. FSFieldIndexCollection hands out one field index per field name from a
 * subdirectory and caches each, so later requests and Save reach the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO; // Path
using Syrenor.Collections;
using Syrenor.Documents;
using Syrenor.Helpers;
using Syrenor.IO;
using Syrenor.Documents.Formatters;

namespace Syrenor.Index.Storages
{
    /// <summary>
    /// サーバー用の全文検索インデックスを管理.
    /// </summary>
    class FSIndexStorage : IIndexStorage
    {
        #region FSFullTextIndex/FSFullTextStorage Implementations.

        /// <summary>
        /// Every store property is set only by OpenOrCreate; until it runs they are all null.
        /// </summary>
        public IDocMainList DocMainList { get; private set; }
        public IFieldIndexCollection FieldIndexCollection { get; private set; }
        public IFieldSeqCollection FieldSeqCollection { get; private set; }
        public IFieldSeqReversedIndexCollection FieldSeqReversedIndexCollection { get; private set; }
        public IOrderedKeyList OrderedKeyList { get; private set; }
        public IInvertedKeyList InvertedKeyList { get; private set; }
        public IDeletedDocIdSet DeletedDocIdSet { get; private set; }
        /// <summary>
        /// Root under which each store gets a fixed-name subdirectory, such as DataPath combined
        /// with DocMainList.
        /// </summary>
        public string DataPath { get; private set; }

        public FSIndexStorage(string dataPath)
        {
            DataPath = dataPath;
        }

        /// <summary>
        /// Each call builds fresh store objects and replaces any held before, so calling it twice
        /// drops the earlier instances without saving them.
        /// </summary>
        public void OpenOrCreate()
        {
            using (var __scopeMeasure = new Measure())
            {
                /// DocMainList.
                var documentListDir = Path.Combine(DataPath, "DocMainList");
                var docList = new PhysicalDirectory(documentListDir);
                DocMainList = new FSDocMainList(docList);

                /// FieldIndexManager.
                var fieldIndexCollectionDir = Path.Combine(DataPath, "FieldIndexCollection");
                var fiColDir = new PhysicalDirectory(fieldIndexCollectionDir);
                FieldIndexCollection = new FSFieldIndexCollection(fiColDir);

                /// FieldSeqManager.
                var fieldSeqManagerDir = Path.Combine(DataPath, "FieldSeqCollection");
                var fsmDir = new PhysicalDirectory(fieldSeqManagerDir);
                FieldSeqCollection = new FSFieldSeqCollection(fsmDir);

                /// FieldSeqReversedIndexManager.
                var fieldSeqReversedIndexCollectionDir = Path.Combine(DataPath, "FieldSeqReversedIndexCollection");
                var fsriDir = new PhysicalDirectory(fieldSeqReversedIndexCollectionDir);
                FieldSeqReversedIndexCollection = new FSFieldSeqReversedIndexCollection(fsriDir);

                /// OrderedKeyList.
                var orderedKeyListDir = Path.Combine(DataPath, "OrderedKeyList");
                // The key lists and the deleted-id set take a path string, while the four stores
                // above take a PhysicalDirectory built from it.
                OrderedKeyList = new FSOrderedKeyList(orderedKeyListDir);

                /// InvertedKeyList.
                var invertedKeyListDir = Path.Combine(DataPath, "InvertedKeyList");
                InvertedKeyList = new FSInvertedKeyList(invertedKeyListDir);

                /// DeletedDocIdSet.
                var deletedDocIdSetDir = Path.Combine(DataPath, "DeletedDocIdSet");
                DeletedDocIdSet = new FSDeletedDocIdSet(deletedDocIdSetDir);
            }
        }

        /// <summary>
        /// The casts to each FS type hold because only OpenOrCreate sets these properties, and it
        /// always sets them to these types.
        /// </summary>
        public void Save()
        {
            using (var __scopeMeasure = new Measure())
            {
                (DocMainList as FSDocMainList).Save();
                (FieldIndexCollection as FSFieldIndexCollection).Save();
                (FieldSeqCollection as FSFieldSeqCollection).Save();
                (FieldSeqReversedIndexCollection as FSFieldSeqReversedIndexCollection).Save();
                (OrderedKeyList as FSOrderedKeyList).Save();
                (InvertedKeyList as FSInvertedKeyList).Save();
                (DeletedDocIdSet as FSDeletedDocIdSet).Save();
            }
        }
        #endregion
    }

    /// <summary>
    /// Main Document.
    /// v2.5; Concurrent insertion limited.
    /// </summary>
    class FSDocMainList : IDocMainList
    {
        /// <summary>
        /// Backing list; Count and index reads go straight to it, and elements are cast to Document
        /// on the way out.
        /// </summary>
        private IBigList _bigList;

        public FSDocMainList(IDirectory dir)
        {
            _bigList = new BigList(dir, new DocumentFormatter());
        }

        public int Count
        {
            get { return _bigList.Count; }
        }

        public System.Collections.IList InnerList
        {
            get { return _bigList; }
        }

        /// <summary>
        /// Returns null rather than throwing when the list is empty; First below does the same.
        /// </summary>
        public Document Last()
        {
            using (var __scopeMeasure = new Measure())
            {
                if (_bigList.Count == 0)
                    return null;
                return _bigList[_bigList.Count - 1] as Document;
            }
        }

        public Document First()
        {
            using (var __scopeMeasure = new Measure())
            {
                if (_bigList.Count == 0)
                    return null;
                return _bigList[0] as Document;
            }
        }

        public Document Single(int index)
        {
            using (var __scopeMeasure = new Measure())
            {
                return _bigList[index] as Document;
            }
        }

        /// <summary>
        /// Stops at the end of the list; the cast to long keeps start + length from overflowing
        /// when length defaults to int.MaxValue.
        /// </summary>
        public List<Document> Take(int start = 0, int length = int.MaxValue)
        {
            using (var __scopeMeasure = new Measure())
            {
                List<Document> tmpList = new List<Document>();
                // For example, with 4 documents, Take(2, 3) reads indexes 2 and 3 and stops at
                // Count, while Take(5) on the same list returns an empty list.
                for (int i = start; i < _bigList.Count && i < (long)start + length; i++)
                {
                    tmpList.Add(_bigList[i] as Document);
                }
                return tmpList;
            }
        }

        public void Add(Document doc)
        {
            using (var __scopeMeasure = new Measure())
            {
                _bigList.Add(doc);
            }
        }

        /// <summary>
        /// Persisting is done by closing the BigList, not by a separate flush call.
        /// </summary>
        public void Save()
        {
            using (var __scopeMeasure = new Measure())
            {
                _bigList.Close();
            }
        }
    }

    /// <summary>
    /// DirectoryCollection of FSFieldIndex objects.
    /// v2.5.0 (Release 20150324): Concurrent insertion limited.
    /// v2.4.7.9; Removed: ConcurrentDictionary
    /// required: Not thread-safe!
    /// required: Not thread-safe!
    /// required: Not thread-safe!
    /// </summary>
    class FSFieldIndexCollection : IFieldIndexCollection
    {
        private IDirectory _directory;

        /// <summary>
        /// Field indexes opened through this instance, keyed by field name; Save reaches only
        /// these.
        /// </summary>
        private Dictionary<string, IFieldIndex> _managers = new Dictionary<string, IFieldIndex>();

        public FSFieldIndexCollection(IDirectory dir)
        {
            _directory = dir;
        }

        /// <summary>
        /// Read from the subdirectories on disk, so it also lists fields saved earlier that have
        /// not been opened through OpenOrCreate yet.
        /// </summary>
        public List<string> FieldNames
        {
            get { return _directory.DirectoryNames.ToList(); }
        }

        public IFieldIndex OpenOrCreate(string fieldName)
        {
            using (var __scopeMeasure = new Measure())
            {
                // A repeated name returns the cached instance, so callers share one FSFieldIndex
                // per field instead of opening a second one on the same directory.
                if (_managers.ContainsKey(fieldName))
                    return _managers[fieldName];
                // The field name becomes a subdirectory name exactly as given.
                var fieldIndexDirectory = Path.Combine(_directory.Path, fieldName);
                var keyDir = new PhysicalDirectory(fieldIndexDirectory);
                var newDic = new FSFieldIndex(keyDir);
                _managers.Add(fieldName, newDic);
                return newDic;
            }
        }

        public void Save()
        {
            using (var __scopeMeasure = new Measure())
            {
                // Save all dictionaries on disk.
                foreach (var item in _managers.Values)
                {
                    (item as FSFieldIndex).Save();
                }
                // The directory is closed only after every cached field index has been saved.
                _directory.Close();
            }
        }
    }
}
