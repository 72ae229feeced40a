/*
 * Opens one FSFieldSeqReversedIndex per field name, in a subdirectory of the base directory named
 * after the field, and caches it so that later calls share the same instance. Save saves each
 * opened index but leaves the base directory open, unlike FSFieldSeqCollection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Syrenor.Collections;
using Syrenor.Helpers;
using Syrenor.IO;
using Syrenor.Index.Formatters;

namespace Syrenor.Index.Storages
{
    class FSFieldSeqReversedIndexCollection : IFieldSeqReversedIndexCollection
    {
        #region Fields
        /// <summary>
        /// Filled only by OpenOrCreate with FSFieldSeqReversedIndex instances, which the cast in
        /// Save depends on. Fields never opened here are neither listed nor saved.
        /// </summary>
        Dictionary<string, IFieldSeqReversedIndex> _Innter = new Dictionary<string, IFieldSeqReversedIndex>();
        IDirectory _BaseDir;
        #endregion

        #region Constructors
        public FSFieldSeqReversedIndexCollection(IDirectory dir)
        {
            _BaseDir = dir;
        }
        #endregion

        #region Methods
        #region IFieldSeqReversedIndexCollection Members

        public IFieldSeqReversedIndex OpenOrCreate(string fieldName)
        {
            IFieldSeqReversedIndex result = default(IFieldSeqReversedIndex);
            using (new Measure())
            {
                if (_Innter.ContainsKey(fieldName))
                    result = _Innter[fieldName];
                else
                {
                    // The subdirectory path is built from the field name exactly as given, so
                    // differently spelled names open different directories.
                    IDirectory dir = new PhysicalDirectory(Path.Combine(_BaseDir.Path, fieldName));
                    IFieldSeqReversedIndex sq = new FSFieldSeqReversedIndex(dir);
                    _Innter.Add(fieldName, sq);
                    result = sq;
                }
            }
            return result;
        }

        public void Save()
        {
            using (new Measure())
            {
                foreach (var f in _Innter.Values)
                    (f as FSFieldSeqReversedIndex).Save();
            }
        }

        #endregion
        #endregion
    }
}
