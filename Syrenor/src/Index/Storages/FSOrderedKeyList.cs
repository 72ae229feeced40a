/*
 * Keeps an ordered key list of strings in memory, backed by the list file at DataPath. The
 * constructor loads the stored strings. Insert puts each keyword at the position found by
 * BinarySearchHelper.GetItemIndex and marks the list modified. Save clears the stored list and
 * refills it from memory, but only while Modified is true.
 */
using System;
using System.Collections.Generic;
using Syrenor.Collections;
using Syrenor.Helpers;
using Syrenor.IO;
namespace Syrenor.Index.Storages
{
	class FSOrderedKeyList : IOrderedKeyList
	{
		List<string> __innerList = new List<string>();

		string __dataPath;

		bool __modified;

		public FSOrderedKeyList(string path)
		{
			using (new Measure())
			{
				this.DataPath = path;
				IDirectory physicalDir = new PhysicalDirectory(this.DataPath);
				IBigList sharedList = new BigList(physicalDir);
				
				// The loaded strings keep their stored order; the constructor does not sort them.
				this.InnerList = sharedList.ConvertTo<string>();

				sharedList.Close();
				this.Modified = false;
			}
		}

		#region IOrderedKeyList Members
		public void Insert(String keyword)
		{
			Measure perf = new Measure();
			try{
			// Marked before the insert, so even an insert that throws leaves the list flagged for
			// saving.
			this.Modified = true;
			var index = BinarySearchHelper.GetItemIndex(this.InnerList, keyword);
			InnerList.Insert(index, keyword);
			}finally{perf.Dispose();}
		}

		/// <summary>
		/// Callers get the live list itself. Changing it directly bypasses the Modified flag, so
		/// Save skips those changes on its own.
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
				// The flag drops only after Clear, AddRange and Close all succeed.
				this.Modified = false;
			}
			}finally{perf.Dispose();}
		}
		#endregion
	}
}
