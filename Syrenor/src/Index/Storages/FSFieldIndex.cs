/*
 * Keeps a field's keyword index on disk. A hash storage in the BHS subdirectory maps each keyword
 * to the positions of data blocks in EXT.dat, and one buffered FSFieldKeywordIndex per opened
 * keyword writes into both stores. OpenOrCreate creates and caches these keyword indexes so that
 * they share the two stores. ContainsKey and Keywords look at both the cache and the hash storage,
 * and Save flushes every cached keyword before it closes the stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syrenor.Collections;
using Syrenor.Helpers;
using Syrenor.IO;
using Syrenor.Index.Formatters;
using Syrenor.SpaceManagement;
namespace Syrenor.Index.Storages
{
    class FSFieldIndex : IFieldIndex
    {
        #region Properties
        /// <summary>
        /// Keyword indexes opened in this session, kept so that a keyword's in-memory buffer is
        /// reused across OpenOrCreate calls.
        /// </summary>
        internal Dictionary<string, FSFieldKeywordIndex> BufferIndex { get; set; }
        internal IBHS BHSIndex { get; set; }
        internal ISpaceManager ExtDataStorage { get; set; }

        #region IFieldIndex Members

        public ICollection<string> Keywords
        {
            get
            {
                string keyword;
                // A fresh set is built on each call, so each stored or buffered keyword appears
                // once, and edits to the returned set do not reach the index.
                var keywords = new HashSet<string>(BHSIndex.Keys.Cast<string>());
                foreach (var s in BufferIndex.Keys)
                {
                    keyword = s;
                    if (!keywords.Contains(keyword))
                        keywords.Add(keyword);
                }
                return keywords;
            }
        }

        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// Инициализирует новый экземпляр класса
        /// </summary>
        /// <param name="dir"></param>
        public FSFieldIndex(IDirectory dir)
        {
            using (new Measure())
            {
                string f = Path.Combine(dir.Path, "BHS");
                var d = new PhysicalDirectory(f);
                BHSIndex = BigHashStorage.OpenOrCreate(d);
                BufferIndex = new Dictionary<string, FSFieldKeywordIndex>();

                string path = "EXT.dat";
                Stream fs = dir.OpenOrNew(path);
                ExtDataStorage = new SimpleTag(fs);
            }
        }

        #endregion

        #region Methods
        #region IFieldIndex Members

        public bool ContainsKey(string keyword)
        {
            // A keyword counts once it has been opened through OpenOrCreate, even if nothing has
            // yet been flushed to the hash storage.
            if (BufferIndex.ContainsKey(keyword)) return true;
            return BHSIndex.ContainsKey(keyword);
        }

        public IFieldKeywordIndex OpenOrCreate(string keyword)
        {
            IFieldKeywordIndex result = default(IFieldKeywordIndex);
            using (new Measure())
            {
                if (!BufferIndex.ContainsKey(keyword))
                {
                    // A new keyword index reads the blocks already stored for this keyword to set
                    // its Count.
                    var docList = new FSFieldKeywordIndex(BHSIndex, ExtDataStorage, keyword);
                    BufferIndex.Add(keyword, docList);
                    result = docList;
                }
                else
                    result = BufferIndex[keyword];
            }
            return result;
        }

        public void Save()
        {
            using (new Measure())
            {
                // The flushes must come before the closes, because each Flush writes a block into
                // ExtDataStorage and updates the keyword's positions in BHSIndex.
                foreach (FSFieldKeywordIndex s in BufferIndex.Values)
                    s.Flush();
                BHSIndex.Close();
                ExtDataStorage.Close();
            }
        }

        #endregion
        #endregion
    }
}
