/*
 * Opens one FSFieldSeq per field name, each in a subdirectory of the base directory named after
 * the field. Each sequence is cached for the life of the collection. Save saves every opened
 * sequence and then closes the base directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syrenor.Collections;
using Syrenor.Helpers;
using Syrenor.IO;
using Syrenor.Index.Formatters;

namespace Syrenor.Index.Storages
{
    class FSFieldSeqCollection : IFieldSeqCollection
    {
        #region Fields
        /// <summary>
        /// Only OpenOrCreate adds to this cache, so every value is an FSFieldSeq, which the cast in
        /// Save relies on.
        /// </summary>
        Dictionary<string, IFieldSeq> fields = new Dictionary<string, IFieldSeq>();
        IDirectory _BaseDir;
        #endregion

        #region Constructors
        public FSFieldSeqCollection(IDirectory dir)
        {
            _BaseDir = dir;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Lists the subdirectory names on disk, so it includes fields stored earlier but not yet
        /// opened, and it builds a new list on each call.
        /// </summary>
        public List<string> FieldNames
        {
            get { return _BaseDir.DirectoryNames.ToList(); }
        }
        #endregion

        #region Methods
        #region IFieldSeqCollection Members

        public IFieldSeq OpenOrCreate(string fieldName)
        {
            IFieldSeq result = default(IFieldSeq);
            using (new Measure())
            {
                // A repeated field name returns the cached sequence, so all callers share one
                // BigList per field.
                if (fields.ContainsKey(fieldName))
                    result = fields[fieldName];
                else
                {
                    IDirectory dir = new PhysicalDirectory(Path.Combine(_BaseDir.Path, fieldName));
                    IFieldSeq sq = new FSFieldSeq(dir);
                    fields.Add(fieldName, sq);
                    result = sq;
                }
            }
            return result;
        }

        public void Save()
        {
            using (new Measure())
            {
                foreach (var f in fields.Values)
                    (f as FSFieldSeq).Save();
                // The base directory is closed only after every opened sequence has closed its own
                // list.
                _BaseDir.Close();
            }
        }
        #endregion
        #endregion
    }
}
