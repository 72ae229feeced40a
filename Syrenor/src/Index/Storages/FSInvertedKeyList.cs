/*
 * Holds a list of keyword strings loaded from the list file at DataPath and writes it back on
 * Save. The constructor reads the stored strings in their stored order. Insert places each new
 * keyword at the index that BinarySearchHelper.GetItemIndex returns. Save rewrites the file only
 * when the list is flagged as modified.
 */
using System;
using System.Collections.Generic;
using Syrenor.Collections;
using Syrenor.Helpers;
using Syrenor.IO;
namespace Syrenor.Index.Storages
{
	class FSInvertedKeyList : IInvertedKeyList
	{
		List<string> __innerList = new List<string>();

		string __dataPath;

		bool __modified;

		public FSInvertedKeyList(string path)
		{
			using (new Measure())
			{
				this.DataPath = path;
				IDirectory physicalDir = new PhysicalDirectory(this.DataPath);
				IBigList sharedList = new BigList(physicalDir);

				// The stored strings are used in their stored order, with nothing re-sorted or
				// removed.
				this.InnerList = sharedList.ConvertTo<string>();

				sharedList.Close();
				this.Modified = false;
			}
		}

		#region IInvertedKeyList Members
		public void Insert(String keyword)
		{
			Measure perf = new Measure();
			try{
			// The flag is set before the search, so it stays true even if the search or the insert
			// throws.
			this.Modified = true;
			var index = BinarySearchHelper.GetItemIndex(this.InnerList, keyword);
			InnerList.Insert(index, keyword);
			}finally{perf.Dispose();}
		}

		/// <summary>
		/// Returns the live list; edits made through it don't set Modified, so Save won't write
		/// them unless something else has flagged the object.
		/// </summary>
		public List<string> InnerList
		{
			get { return __innerList; }
			private set { __innerList = value; }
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

		public void Save()
		{
			Measure perf = new Measure();
			try{
			if (this.Modified)
			{
				IDirectory physicalDir = new PhysicalDirectory(this.DataPath);
				IBigList sharedList = new BigList(physicalDir);

				sharedList.Clear();
				sharedList.AddRange(this.InnerList);

				sharedList.Close();
				// This is cleared only after Close returns, so a failed write can be retried by
				// calling Save again.
				this.Modified = false;
			}
			}finally{perf.Dispose();}
		}
		#endregion
	}
}
