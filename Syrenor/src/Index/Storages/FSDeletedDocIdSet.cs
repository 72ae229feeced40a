using System;
using System.Collections.Generic;
using System.Linq;
using Syrenor.Helpers;
using Syrenor.IO;
using Syrenor.Collections;
namespace Syrenor.Index.Storages
{
    /// <summary>
    /// Set of deleted document numbers backed by disk; the whole set lives in memory and is written
    /// back only by Save.
    /// </summary>
    class FSDeletedDocIdSet : IDeletedDocIdSet
    {
        #region Private Members
        HashSet<int> __innnerSet;

        string __dataPath;

        bool __modified;
        #endregion

        #region Properties
        public HashSet<int> InnnerSet
        {
            get
            {
                return __innnerSet;
            }
            set
            {
                __innnerSet = value;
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
                // Loading into a HashSet folds duplicate numbers in the stored list into one
                // entry.
                this.InnnerSet = new HashSet<int>(sharedList.ConvertTo<int>());
                sharedList.Close();
                // The set matches what is on disk right after loading.
                this.Modified = false;
            }
        }
        #endregion

        #region IDeletedDocIdSet Members
        public bool Contains(int docId)
        {
            Measure perf = new Measure();
            try
            {
                return InnnerSet.Contains(docId);
            }
            finally { perf.Dispose(); }
        }

        public void Add(int docId)
        {
            Measure perf = new Measure();
            try
            {
                // Modified is set even when the number is already present, so Save rewrites the
                // file anyway.
                this.Modified = true;
                InnnerSet.Add(docId);
            }
            finally { perf.Dispose(); }
        }

        public void Remove(int docId)
        {
            Measure perf = new Measure();
            try
            {
                this.Modified = true;
                // Removing a number that is not present still marks the set modified.
                InnnerSet.Remove(docId);
            }
            finally { perf.Dispose(); }
        }

        public void Clear()
        {
            Measure perf = new Measure();
            try
            {
                this.Modified = true;
                InnnerSet.Clear();
            }
            finally { perf.Dispose(); }
        }

        public void Save()
        {
            Measure perf = new Measure();
            try
            {
                // Nothing is written when no Add, Remove or Clear has happened since the last load
                // or save.
                if (this.Modified == false)
                    return;
                IDirectory physicalDir = new PhysicalDirectory(this.DataPath);
                IBigList sharedList = new BigList(physicalDir);
                sharedList.Clear();
                // A HashSet has no defined order, so the numbers are written in whatever order
                // ToList yields.
                sharedList.AddRange(this.InnnerSet.ToList());
                sharedList.Close();
                this.Modified = false;
            }
            finally { perf.Dispose(); }
        }
        #endregion
    }
}
