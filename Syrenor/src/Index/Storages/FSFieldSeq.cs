/*
 * Stores a field's sequence of SeqDocInfo values in a BigList in the given directory, using
 * SeqDocInfoFormatter. Insert, Single and Count pass straight through to that list, InnerList
 * exposes the list itself, and Save closes it.
 */
using System;
using Syrenor.Collections;
using Syrenor.Helpers;
using Syrenor.IO;
using Syrenor.Index.Formatters;
namespace Syrenor.Index.Storages
{
    class FSFieldSeq : IFieldSeq
    {
        #region Fields
        private IBigList _Keys;
        #endregion
        #region Constructors
        public FSFieldSeq(IDirectory dir)
        {
            _Keys = new BigList(dir, new SeqDocInfoFormatter());
        }
        #endregion

        #region Properties
        public int Count
        {
            get { return _Keys.Count; }
        }

        #endregion

        #region Methods
        #region IFieldSeq Members


        public void Insert(int index, SeqDocInfo docInfo)
        {
            using (new Measure())
                _Keys.Insert(index, docInfo);
        }

        /// <summary>
        /// The as cast returns null rather than throwing when the stored element is not a
        /// SeqDocInfo.
        /// </summary>
        public SeqDocInfo Single(int index)
        {
            SeqDocInfo result = default(SeqDocInfo);
            using (new Measure())
                result = _Keys[index] as SeqDocInfo;
            return result;
        }

        /// <summary>
        /// Changes made through this list go straight to the stored sequence without passing
        /// through Insert.
        /// </summary>
        public System.Collections.IList InnerList
        {
            get { return _Keys; }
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
