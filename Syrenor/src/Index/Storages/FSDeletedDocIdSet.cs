/*
 * Keeps a set of deleted document ids in memory and writes it back to a list file under DataPath.
 * The constructor reads every stored id into a HashSet and clears the Modified flag. Add, Remove
 * and Clear change only the in-memory set and mark it modified. Save rewrites the stored list from
 * the set, and only when something has changed since the last load or save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syrenor.Helpers;
using Syrenor.IO;
using Syrenor.Collections;
namespace Syrenor.Index.Storages
{
    class FSDeletedDocIdSet : IDeletedDocIdSet
    {
        #region Private Members
        /// <summary>
        /// The live set of deleted ids; every query and change goes here, and the file is read only
        /// by the constructor and written only by Save.
        /// </summary>
        HashSet<int> __innerSet;

        string __dataPath;

        /// <summary>
        /// Becomes true after any Add, Remove or Clear since the last load or save, even when the
        /// call changed nothing, such as adding an id that is already present.
        /// </summary>
        bool __modified;
        #endregion

        #region Properties
        public HashSet<int> InnerSet
        {
            get
            {
                return __innerSet;
            }
            set
            {
                __innerSet = value;
            }
        }
        #endregion

        #region IStorageObject Members
        public String DataPath
        {
            get
            {
                return __dataPath;
            }
            set
            {
                __dataPath = value;
            }
        }

        public Boolean Modified
        {
            get
            {
                return __modified;
            }
            set
            {
                __modified = value;
            }
        }

        public FSDeletedDocIdSet(String path)
        {
            using (new Measure())
            {
                this.DataPath = path;
                IDirectory physicalDir = new PhysicalDirectory(this.DataPath);
                IBigList sharedList = new BigList(physicalDir);
                // If the stored list holds the same id more than once, the set keeps it only once.
                this.InnerSet = new HashSet<int>(sharedList.ConvertTo<int>());
                sharedList.Close();
                this.Modified = false;
            }
        }
        #endregion

        #region IDeletedDocIdSet Members
        public bool Contains(int docId)
        {
            using (new Measure())
            {
                return InnerSet.Contains(docId);
            }
        }

        public void Add(int docId)
        {
            using (new Measure())
            {
                this.Modified = true;
                InnerSet.Add(docId);
            }
        }

        public void Remove(int docId)
        {
            using (new Measure())
            {
                this.Modified = true;
                InnerSet.Remove(docId);
            }
        }

        public void Clear()
        {
            using (new Measure())
            {
                this.Modified = true;
                InnerSet.Clear();
            }
        }

        public void Save()
        {
            using (new Measure())
            {
                // An unchanged set skips the write completely.
                if (this.Modified == false)
                    return;
                IDirectory physicalDir = new PhysicalDirectory(this.DataPath);
                IBigList sharedList = new BigList(physicalDir);
                sharedList.Clear();
                // Ids are written in the set's enumeration order, which is not sorted.
                sharedList.AddRange(this.InnerSet.ToList());
                sharedList.Close();
                // This is reset only after Close returns, so if any write step throws the set
                // stays flagged and a later Save tries again.
                this.Modified = false;
            }
        }
        #endregion
    }
}
