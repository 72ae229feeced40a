/*
 * Keeps a per-document integer table in a BigList, indexed by document id, where -1 marks an id
 * that has no value yet. IncreaseTo grows the table, Set and Single write and read one slot, and
 * Save closes the list.
 */
using System;
using Syrenor.Collections;
using Syrenor.Helpers;
using Syrenor.IO;
namespace Syrenor.Index.Storages
{
    class FSFieldSeqReversedIndex : IFieldSeqReversedIndex
    {
        #region Fields
        private IBigList _Keys;
        #endregion
        #region Constructors
        public FSFieldSeqReversedIndex(IDirectory dir)
        {
            _Keys = new BigList(dir);
        }
        #endregion

        #region Properties
        public int Count
        {
            get { return _Keys.Count; }
        }

        #endregion

        #region Methods
        #region IFieldSeqReversedIndex Members

        /// <summary>
        /// Pads with -1 until the count reaches newSize and never shrinks the table. For example, a
        /// count of 3 with newSize 5 adds two entries, while newSize 2 adds none.
        /// </summary>
        public void IncreaseTo(int newSize)
        {
            using (new Measure())
            {
                int count = _Keys.Count;
                while (count < newSize)
                {
                    _Keys.Add(-1);
                    count++;
                }
            }
        }

        /// <summary>
        /// The stored element is unboxed as int. In this class, slots exist only up to Count, and
        /// only IncreaseTo raises Count.
        /// </summary>
        public int Single(int docId)
        {
            int result = default(int);
            using (new Measure())
                result = (int)_Keys[docId];
            return result;
        }

        public void Set(int docId, int value)
        {
            using (new Measure())
                _Keys[docId] = value;
        }

        public void Save()
        {
            using (new Measure())
                _Keys.Close();
        }

        #endregion
        #endregion
    }
}
