using Syrenor.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Syrenor.Collections
{

	/// <summary>
	/// Container class for serialized objects.
	/// </summary>
	internal class BigHashStorage : IBHS
	{
		/// <summary>
		/// Settings file holding N and NextSize; its presence marks a directory as an existing
		/// table.
		/// </summary>
		private const string _INFONAME = "info.xml";	//名称
		internal IList<BigHashStorageCore> m_BHSList;	//装储的列表
		private int _nextSize;
		private double _N;												//键文件的容量
		private IDirectory _iparent;									//父目录
		private IFormatter _formatter;									//序列化方法
		private bool _valuesChanged = false;							//存储的物体改变了

		public int ResizeFactor
		{

			set
			{
				_ResizeFactor = value;
			}
			get
			{
				return _ResizeFactor;
			}

		}

		public int InitSize
		{

			set
			{
				_InitSize = value;
			}
			get
			{
				return _InitSize;
			}

		}

		private int Find(string key)
		{
			int index = 0;
			lock (this)
			{
				while (index < m_BHSList.Count)
				{
					if (m_BHSList[index].ContainsKey(key))
						return index;
					index++;
				}
				return -1;
			}
		}

		private int _ResizeFactor = 2;					//调整到的大小
		private int _InitSize = 100000;					//初始化大小


		/// <summary>
		/// Create a BigHashStorage from existed directory.
		/// </summary>
		/// <param name="dir">Directory which contain information of hash table.</param>
		public BigHashStorage(IDirectory dir, IFormatter formatter)
		{
			_iparent = dir;
			_formatter = formatter;

			// Reopening requires info.xml; a directory with files but without it is rejected.
			if (!_iparent.Exists(_INFONAME))
				throw new Exception("ZendarelBadFormat");
			Open();

			// Restore contents
			int i = 0;
			m_BHSList = new List<BigHashStorageCore>();
			// Segments are restored in numeric order, so list order matches creation order and the
			// last entry is the one that receives new keys.
			while (_iparent.ExistsDirectory(i.ToString() + ".sub"))
			{
				IDirectory newdir = _iparent.OpenDirectory(i.ToString() + ".sub");
				m_BHSList.Add(new BigHashStorageCore(newdir, _formatter));
				i++;
			}
		}

		/// <summary>
		/// Create a BigHashStorage from existed directory.
		/// </summary>
		/// <param name="dir">Directory which contain information of hash table.</param>
		public BigHashStorage(IDirectory dir)
			: this(dir, new BinaryFormatter())
		{
		}

		/// <summary>
		/// Create a new BigHashStorage
		/// </summary>
		/// <param name="dir">Directory to store information of hash table.</param>
		/// <param name="N">The size of the first key file.</param>
		/// <param name="formatter">Formatter used to convert information.</param>
		public BigHashStorage(IDirectory dir, double n, IFormatter formatter)
		{
			_iparent = dir;
			_formatter = formatter;
			_N = n;
			// Reads _InitSize as currently set; changing InitSize after construction has no effect
			// on this table.
			_nextSize = _InitSize;
			m_BHSList = new List<BigHashStorageCore>();
			IDirectory sdir = _iparent.NewDirectory("0.sub");
			m_BHSList.Add(new BigHashStorageCore(sdir, _nextSize, n, _formatter));
			// From here on _nextSize is the capacity the next segment will get.
			_nextSize *= _ResizeFactor;
			_valuesChanged = true;
		}

		/// <summary>
		/// Create a new BigHashStorage
		/// </summary>
		/// <param name="dir">Directory to store information of hash table.</param>
		/// <param name="N">The size of the first key file.</param>
		public BigHashStorage(IDirectory dir, double n)
			: this(dir, n, new BinaryFormatter())
		{
		}

		/// <summary>
		/// Opens existed table or creates a new one.
		/// </summary>
		/// <param name="dir">Directory contains the table info.</param>
		/// <param name="formatter">Serialize formatter.</param>
		/// <returns>Table.</returns>
		public static BigHashStorage OpenOrCreate(IDirectory dir, IFormatter formatter)
		{
			// Any file in the directory counts as an existing table; an empty directory gets a new
			// table with N = 2.
			if (dir.FileCount > 0)
				return new BigHashStorage(dir, formatter);
            return new BigHashStorage(dir, 2, formatter);
		}

		/// <summary>
		/// Opens existed table or creates a new one.
		/// </summary>
		/// <param name="dir">Directory contains the table info.</param>
		/// <returns>Table.</returns>
		public static BigHashStorage OpenOrCreate(IDirectory dir)
		{
			return OpenOrCreate(dir, new BinaryFormatter());
		}

		/// <summary>
		/// Inserts a key with its value.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">Value bind to key.</param>
		/// <returns>Index of the segment.</returns>
		public int Insert(string key, object value)
		{
			lock (this)
			{

				// Keys are unique across all segments: the check scans every segment before
				// inserting, so a duplicate throws even if it lives in an older, full segment.
				if (Find(key) != -1)
					throw new Exception(string.Format("Key '{0}' is already exist in hash table.", key));
				if (m_BHSList.Count > 0)
				{
					BigHashStorageCore lastBHS = m_BHSList[m_BHSList.Count - 1];
					// _nextSize is always one growth step ahead of the last segment's capacity, so
					// dividing by _ResizeFactor gives that segment's size. With InitSize 100000
					// and factor 2: first segment holds 100000, _nextSize is 200000, and 200000 /
					// 2 = 100000.
					if (lastBHS.Count < (_nextSize / _ResizeFactor))
					{
						_valuesChanged = true;
						return lastBHS.Insert(key, value);
					}
				}
				// Existing segments and info.xml are flushed before a new sub-directory is
				// created.
				Flush();
				// Segment directories are named 0.sub, 1.sub, ... in order; the reopening
				// constructor stops at the first missing number, so the names must stay
				// contiguous.
				IDirectory newdir = _iparent.NewDirectory(m_BHSList.Count.ToString()
					+ ".sub");
				m_BHSList.Add(new BigHashStorageCore(newdir, _nextSize, _N, _formatter));
				// Grows geometrically: 100000, 200000, 400000 with the default factor.
				_nextSize *= _ResizeFactor;
				_valuesChanged = true;
				// The recursive call now finds the fresh segment with room; Find runs again, which
				// costs one more scan of all segments.
				return Insert(key, value);
			}
		}

		public void Flush()
		{
			lock (this)
			{
				// Only writes when something changed since the last flush, so repeated Flush calls
				// are cheap.
				if (!_valuesChanged)
					return;
				foreach (IBHS bhs in m_BHSList)
					bhs.Flush();
				WriteInfo();
				_iparent.Flush();
				_valuesChanged = false;
			}
		}

		/// <summary>
		/// Writes the information of table.
		/// </summary>
		private void WriteInfo()
		{
			lock (this)
			{
				using (Stream infoStream = _iparent.New(_INFONAME, true))
				using (StreamWriter writer = new StreamWriter(infoStream, Encoding.UTF8))
				{
					XmlDocument doc = new XmlDocument();
					XmlNode root = doc.CreateNode(XmlNodeType.Element,
						"Zendarel.BHS", "");

					XmlNode ndN = doc.CreateNode(XmlNodeType.Element, "N", "");
					// Written with the current culture's number format and read back with
					// double.Parse in the same culture.
					ndN.InnerText = _N.ToString();
					root.AppendChild(ndN);

					XmlNode ndNextSize = doc.CreateNode(XmlNodeType.Element, "NextSize", "");
					ndNextSize.InnerText = _nextSize.ToString();
					root.AppendChild(ndNextSize);

					doc.AppendChild(root);
					writer.Write(doc.OuterXml);
				}
			}
		}

		/// <summary>
		/// Reads the information of table.
		/// </summary>
		private void Open()
		{
			lock (this)
			{
				using (Stream infoStream = _iparent.Open(_INFONAME))
				using (StreamReader reader = new StreamReader(infoStream, Encoding.UTF8))
				{
					string xmlstr = reader.ReadToEnd();

					XmlDocument doc = new XmlDocument();
					doc.LoadXml(xmlstr);
					// _nextSize is restored here, which lets Insert keep deriving the last
					// segment's capacity after a reopen.
					_N = double.Parse(doc.SelectSingleNode("/Zendarel.BHS/N").InnerText);
					_nextSize = int.Parse(
						doc.SelectSingleNode("/Zendarel.BHS/NextSize").InnerText);
				}
			}
		}

		/// <summary>
		/// Close file stream.
		/// </summary>
		public void Close()
		{
			lock (this)
			{
				// Flushing first writes pending changes before segment streams and the directory
				// are closed.
				Flush();
				foreach (IBHS bhs in m_BHSList)
					bhs.Close();
				_iparent.Close();
			}
		}

		/// <exception cref="Exception">Incomplete.</exception>
		public void Optimize()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		//IDictionary members
		public bool ContainsKey(object key)
		{
			return (Contains(key));
		}

		public void Add(object key, object value)
		{
			this.Insert(key.ToString(), value);
		}

		public void Clear()
		{
			lock (this)
			{
				foreach (IBHS bhs in m_BHSList)
					bhs.Clear();
				// Marks dirty so the next Flush persists the emptied segments; the segments
				// themselves stay, and no new ones are created.
				_valuesChanged = true;
			}
		}

		public bool Contains(object key)
		{
			lock (this)
			{
				if (Find(key.ToString()) != -1)
					return true;
				return false;
			}
		}

		public IDictionaryEnumerator GetEnumerator()
		{
			return new BigHashStorageEnumerator(this);
		}

        public bool IsFixedSize
        {
            get { return false; }
        }

		public bool IsReadOnly { get { return false; } }

		public ICollection Keys
		{
			get
			{
				lock (this)
				{
					ArrayList ar = new ArrayList();
					foreach (IBHS bhs in m_BHSList)
						ar.AddRange(bhs.Keys);
					return ar;
				}
			}
		}

		public void Remove(object key)
		{
			lock (this)
			{
				int index;
				if ((index = Find(key.ToString())) != -1)
					m_BHSList[index].Remove(key.ToString());
				// Set even when the key was not found, so a missing-key Remove still causes the
				// next Flush to write.
				_valuesChanged = true;
			}
		}

		public ICollection Values
		{
			get
			{
				lock (this)
				{
					ArrayList valueList = new ArrayList();
					IEnumerator ie = Keys.GetEnumerator();
					while (ie.MoveNext())
					{
						string key = (string)ie.Current;
						// Each value is fetched by key, which scans the segments once per key.
						valueList.Add(this[key]);
					}
					return valueList;
				}
			}
		}

		public object this[object key]
		{
			get
			{
				lock (this)
				{
					int index;
					// A missing key throws ArgumentNullException although the key itself is not
					// null.
					if ((index = Find(key.ToString())) == -1)
						throw new ArgumentNullException("key");
					object obj = m_BHSList[index][key.ToString()];
					return obj;
				}
			}
			set
			{
				lock (this)
				{
					int index;
					if ((index = Find(key.ToString())) == -1)
						throw new Exception("Set text failed.");
					m_BHSList[index][key.ToString()] = value;
					_valuesChanged = true;
				}
			}
		}

		public void CopyTo(System.Array array, int index)
		{
			lock (this)
			{
				IDictionaryEnumerator ide = GetEnumerator();
				while (ide.MoveNext())
				{
					// Only keys are copied, one per array slot starting at index.
					array.SetValue(ide.Key, index);
					index++;
				}
			}
		}

		public int Count
		{
			get
			{
				int ret = 0;
				lock (this)
				{
					foreach (IBHS bhs in m_BHSList)
						ret += bhs.Count;
					return ret;
				}
			}
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			lock (this)
			{
				return new BigHashStorageEnumerator(this);
			}
		}

		#endregion

	}


}
