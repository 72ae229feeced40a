/*
 * Stores string keys and serialized values on disk as an open-addressing hash table. A slot file
 * holds fixed 25-byte records (a state flag, two hash codes, and the offsets of the value and key
 * blocks). Keys and values live in their own files, where space managers allocate blocks. A
 * BitArray mirrors which slots are live, and a small XML file keeps the entry count. The
 * constructors either open existing files and load the count and map, or create new files sized to
 * size * n. Lookups, inserts and removals all probe linearly from a start slot given by the first
 * hash, and changes reach disk only through Flush or Close.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections;
using System.Runtime.Serialization;

using Syrenor.IO;
using Syrenor.Collections.HashLibrary;
using System.Xml.Serialization;
using Syrenor.Helpers;
using Syrenor.SpaceManagement;


namespace Syrenor.Collections
{
	/// <summary>
	/// Procides a large scale and high performance file-based 
	/// hashtable, which is used to store a large amount of data 
	/// with key-value pairs.
	/// </summary>
	internal class BigHashStorageCore : IBHS
	{
		#region Private constants and fields

			/// <summary>
			/// Record layout is 1 + 4 + 4 + 8 + 8 = 25 bytes, so the field offsets below come out
			/// as 0, 1, 5, 9 and 17.
			/// </summary>
			internal const int	ITEMSIZE			= 25;
			/// <summary>
			/// The flag byte is 0 for a slot never used, 1 for a live record and 2 for a removed
			/// record; probing treats each state differently.
			/// </summary>
			internal const int	ENABLE_FLAG			= 0;
			internal const int	HASH_A_FLAG			= ENABLE_FLAG + sizeof(byte);
			internal const int	HASH_B_FLAG			= HASH_A_FLAG + sizeof(int);
			internal const int	VALUE_POINTER_FLAG	= HASH_B_FLAG + sizeof(int);
			internal const int	KEY_POINTER_FLAG	= VALUE_POINTER_FLAG + sizeof(long);
			/// <summary>
			/// Key of the hashtable is an arbitrary string.
			/// Fisrt hash algorithm.
			/// </summary>
			private static IEqualityComparer	_Hash1				= HashFactory.CreateEqualityComparer(HashType.MD5);
			/// <summary>
			/// Key of the hashtable is an arbitrary string.
			/// Second hash algorithm.
			/// </summary>
			private static IEqualityComparer	_Hash2				= HashFactory.CreateEqualityComparer(HashType.MySql);
			/// <summary>
			/// Key of the hashtable is an arbitrary string.
			/// Thrid hash algorithm.
			/// </summary>
			private static IEqualityComparer	_Hash3				= HashFactory.CreateEqualityComparer(HashType.JSHash);
			/// <summary>
			/// These setters are static, so they change placement and stored hashes for every
			/// instance; records written under other comparers would no longer match their keys.
			/// </summary>
			public static IEqualityComparer Hash1 {set {_Hash1 = value;}}
			public static IEqualityComparer Hash2 {set {_Hash2 = value;}}
			public static IEqualityComparer Hash3 {set {_Hash3 = value;}}
			/// <summary>
			/// Only the creating constructor reads _N, so setting it later does not resize the slot
			/// file; it only marks the state as changed.
			/// </summary>
			public double N {set {lock(this){_N = value; IsChanged = true;}}}
			/// <summary>
			/// Gets the capacity.
			/// </summary>
			/// <value>The capacity.</value>
			/// <returns>Returns the capacity.</returns>
			public int Capacity {get {lock (this) {return _Capacity;}}}
			/// <summary>
			/// Returns the live BitArray itself, so a caller holding it sees later inserts and
			/// removals, even outside the lock.
			/// </summary>
			public BitArray Map {get {lock (this) {return _Map;}}}

			/// <summary>
			/// Length extensibility.
			/// </summary>
			private double				_N					= 2.0;

		#endregion

		#region Global environment

			/*
			
				hash.dat
			
					info
			
					Total byte size: capacity * (
													0
													+
													ENABLE_FLAG (1 bytes, 8 bits)
													+ 
													HASH_A_FLAG (4 bytes, 32 bits)
													+
													HASH_B_FLAG (4 bytes, 32 bits)
													+ 
													VALUE_POINTER_FLAG (8 bytes, 64 bits)
													+
													KEY_POINTER_FLAG (8 bytes, 64 bits)
													
												);
			*/
			#region Private members

				private bool				IsChanged;

				/// <summary>
				/// Directory that holds the files.
				/// </summary>
				private IDirectory						Dir;
				/// <summary>
				/// File where we store the hashtable.
				/// </summary>
				private Stream							FileHash;
				/// <summary>
				/// File where we store the keys of the hashtable.
				/// </summary>
				private Stream							FileKey;
				/// <summary>
				/// File where we store the values related to the keys.
				/// </summary>
				private Stream							FileValue;
				/// <summary>
				/// File where we store the map about which slots
				/// are currently taken by the hashtable records.
				/// </summary>
				private Stream							FileMap;
				/// <summary>
				/// File where we buffer some useful information
				/// about the hashtable.
				/// </summary>
				private Stream							FileInformation;
				/// <summary>
				/// Allocate variable-length blocks inside key.dat and value.dat; slot records keep
				/// the block positions these return.
				/// </summary>
				private ISpaceManager					SMKey;
				private ISpaceManager					SMValue;
				private int								_Capacity;
				/// <summary>
				/// BitArray used as map of slots that are taken 
				/// by the hashtable records.
				/// </summary>
				private BitArray						_Map;
				/// <summary>
				/// Serializes stored values only; the slot map is always written with its own
				/// BinaryFormatter.
				/// </summary>
				private IFormatter						_Formatter;

				/// <summary>
				/// Number of live records, kept in memory and written to the info file on Flush.
				/// </summary>
				private int								_Count;

				/// <summary>
				/// Opens an existing store, and expects all five files to hold content written by
				/// an earlier Flush, because the count and map are read back at once.
				/// </summary>
				internal BigHashStorageCore(IDirectory dir, IFormatter formatter)
				{
					Dir							= dir;
					_Formatter						= formatter;
					
					string	nameFileInfo		= "info.xml";
					string	nameFileHash		= "hash.dat";
					string	nameFileKey			= "key.dat";
					string	nameFileValue		= "value.dat";
					string	nameFileMap			= "map.dat";

					FileHash					= Dir.Open(nameFileHash);
					FileKey						= Dir.Open(nameFileKey);
					FileValue					= Dir.Open(nameFileValue);
					FileMap						= Dir.Open(nameFileMap);
					FileInformation				= Dir.Open(nameFileInfo);

					// Capacity comes from the slot file length, e.g. a 2500-byte hash.dat gives
					// 100 slots; integer division ignores any trailing partial record.
					_Capacity							= (int)(FileHash.Length / ITEMSIZE);
					if (_Capacity <= 0)
					{
						// The streams opened above are closed before the constructor fails.
						FileHash.Close(); FileKey.Close(); FileValue.Close(); FileMap.Close(); FileInformation.Close();
						throw new Exception("BigHashStorageCore.Capacity can not be zero.");
					}
					SMKey						= new SimpleTag(FileKey);
					SMValue						= new SimpleTag(FileValue);

					// The info file and map file must both parse here, or construction fails after
					// the streams are already open.
					DeserializeCount();
					Deserialize();
				}
				internal BigHashStorageCore(IDirectory dir)
					:this(dir, new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter())
				{
				}
				/// <summary>
				/// Creates a fresh store whose capacity is size * n slots, e.g. size 1000 and n 2.0
				/// give 2000 slots and a 50000-byte hash.dat.
				/// </summary>
				internal BigHashStorageCore(IDirectory dir, int size, double n, IFormatter formatter)
				{
					Dir							= dir;
					_Formatter						= formatter;
					
					string	nameFileInfo		= "info.xml";
					string	nameFileHash		= "hash.dat";
					string	nameFileKey			= "key.dat";
					string	nameFileValue		= "value.dat";
					string	nameFileMap			= "map.dat";

					FileHash					= Dir.New(nameFileHash);
					FileKey						= Dir.New(nameFileKey);
					FileValue					= Dir.New(nameFileValue);
					FileMap						= Dir.New(nameFileMap);
					FileInformation				= Dir.New(nameFileInfo);

					_N						= n;
					// The cast truncates, so size 1 with n 0.5 gives 0 and is rejected just below.
					_Capacity					= (int)(size * _N);
					if (_Capacity <= 0)
					{
						// The streams opened above are closed before the constructor fails.
						FileHash.Close(); FileKey.Close(); FileValue.Close(); FileMap.Close(); FileInformation.Close();
						throw new Exception("BigHashStorageCore.Capacity can not be zero.");
					}

					FileHash.SetLength(_Capacity * ITEMSIZE);
					SMKey						= new SimpleTag(FileKey);
					SMValue						= new SimpleTag(FileValue);
					_Map							= new BitArray(_Capacity);
					// Marking the state changed makes the first Flush write the map and count,
					// which the opening constructor later needs.
					IsChanged					= true;
				}
				internal BigHashStorageCore(IDirectory dir, int size, double n)
					:this(dir, size, n, new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter())
				{
				}

			#endregion
			#region Private methods
			
				/// <summary>
				/// Same probe as the internal overload, but it hands back the two secondary hashes
				/// so that Insert can store them in the new record.
				/// </summary>
				private int GetHashtablePos(string keyword, string action, ref int hashA, ref int hashB)
				{
					lock(this)
					{
						// Adding 2^31 moves the signed hash into 0..2^32-1, e.g. Int32.MinValue
						// becomes 0 and -1 becomes 2147483647; the uint cast keeps that value.
						// With hash 5 and capacity 100, 2147483653 % 100 picks slot 53.
						long					n1					= _Hash1.GetHashCode(keyword) + (long)System.Int32.MaxValue + 1;
						uint					nu1					= (uint)n1;
						hashA											= _Hash2.GetHashCode(keyword);
						hashB											= _Hash3.GetHashCode(keyword);

						int						nPos1				= (int)( (long)nu1 % _Capacity );
						int						nPosOri				= nPos1;
						
						byte[]						nSingle				= new byte[ITEMSIZE];
						long						nOffset				= 0;
						int							nFreed				= -1;

						while (true)
						{
							lock (this)
							{
								// Seeking relative to the current position by target minus
								// Position lands on byte slot * 25, e.g. slot 53 starts at byte
								// 1325.
								nOffset								= nPosOri*nSingle.Length - FileHash.Position;
								FileHash.Seek(nOffset, SeekOrigin.Current);
								FileHash.Read(nSingle, 0, nSingle.Length);
							}
							// An empty slot ends the chain. For an add it returns the first
							// removed slot seen, or else this empty one. A seek returns -1,
							// because the key would have been placed no further along than this
							// slot.
							if (nSingle[ENABLE_FLAG] == 0)
							{
								if (action == "add")
								{
									return nFreed >= 0 ? nFreed : nPosOri;
								}
								else if (action == "seek")
								{
									return -1;
								}
							}
							else
							{
								// Keys are matched only by the two stored hash codes; the key text
								// in key.dat is never compared. For an add, a match means a
								// duplicate.
								if (nSingle[ENABLE_FLAG] == 1 && System.BitConverter.ToInt32(nSingle, HASH_A_FLAG) == hashA
									&& System.BitConverter.ToInt32(nSingle, HASH_B_FLAG) == hashB)
								{
									if (action == "add")
									{
										throw new ArgumentException(string.Format("Key '{0}' is already exist in hash table.", keyword.ToString()));
									}
									else if (action == "seek")
									{
										return nPosOri;
									}
								}
								else
								{
									// A removed slot (flag 2) keeps the probe chain going; an add takes the first one.
									if (nSingle[ENABLE_FLAG] == 2 && nFreed < 0)
										nFreed								= nPosOri;
									// Linear probing with wraparound, e.g. with capacity 100, slot
									// 99 moves on to slot 0.
									nPosOri									= (nPosOri + 1) % _Capacity;
								}
								// Stops after one full cycle back to the start slot, which happens
								// when no empty slot exists.
								if (nPosOri == nPos1)
									break;
							}
						}
						// After a full cycle, an add can still reuse a removed slot; if every slot
						// is live it gets -1, which Insert reports as out of range.
						return action == "add" ? nFreed : -1;
					}

				}
				/// <summary>
				/// Runs the same probe as the private overload but discards the hashes; Contains,
				/// Remove and the indexer use it with "seek".
				/// </summary>
				internal int GetHashtablePos(string keyword, string action)
				{
					lock(this)
					{
						long					n1					= _Hash1.GetHashCode(keyword) + (long)System.Int32.MaxValue + 1;
						uint					nu1					= (uint)n1;
						int						nA					= _Hash2.GetHashCode(keyword);
						int						nB					= _Hash3.GetHashCode(keyword);

						int						nPos1				= (int)( (long)nu1 % _Capacity );
						int						nPosOri				= nPos1;
						
						byte[]						nSingle				= new byte[ITEMSIZE];
						long						nOffset				= 0;
						int							nFreed				= -1;

						while (true)
						{
							lock (this)
							{
								nOffset								= nPosOri*nSingle.Length - FileHash.Position;
								FileHash.Seek(nOffset, SeekOrigin.Current);
								FileHash.Read(nSingle, 0, nSingle.Length);
							}
							if (nSingle[ENABLE_FLAG] == 0)
							{
								if (action == "add")
								{
									return nFreed >= 0 ? nFreed : nPosOri;
								}
								else if (action == "seek")
								{
									return -1;
								}
							}
							else
							{
								if (nSingle[ENABLE_FLAG] == 1 && System.BitConverter.ToInt32(nSingle, HASH_A_FLAG) == nA
									&& System.BitConverter.ToInt32(nSingle, HASH_B_FLAG) == nB)
								{
									if (action == "add")
									{
										throw new ArgumentException(string.Format("Key '{0}' is already exist in hash table.", keyword.ToString()));
									}
									else if (action == "seek")
									{
										return nPosOri;
									}
								}
								else
								{
									// A removed slot (flag 2) keeps the probe chain going; an add takes the first one.
									if (nSingle[ENABLE_FLAG] == 2 && nFreed < 0)
										nFreed								= nPosOri;
									nPosOri									= (nPosOri + 1) % _Capacity;
								}
								if (nPosOri == nPos1)
									break;
							}
						}
						return action == "add" ? nFreed : -1;
					}

				}
				/// <summary>
				/// Returns a copy of the 25-byte record at the given slot, using the same relative
				/// seek as the probe.
				/// </summary>
				internal byte[] ReadHashItem(int hashPos)
				{
					lock (this)
					{
						long					nOffset				= hashPos*ITEMSIZE;
						byte[]						buf					= new byte[ITEMSIZE];
						lock (FileHash)
						{
							nOffset									= nOffset - FileHash.Position;
							FileHash.Seek(nOffset, SeekOrigin.Current);
							FileHash.Read(buf, 0, buf.Length);
						}

						return buf;
					}
				}
				/// <summary>
				/// The caller passes a 25-byte record; the buffer length decides how many bytes are
				/// written from the start of the slot.
				/// </summary>
				internal void WriteHashItem(int hashPos, byte[] buf)
				{
					lock(this)
					{
						long					nOffset				= hashPos*ITEMSIZE;
						lock (FileHash)
						{
							nOffset									= nOffset - FileHash.Position;
							FileHash.Seek(nOffset, SeekOrigin.Current);
							FileHash.Write(buf, 0, buf.Length);
						}
					}
				}
				/// <summary>
				/// Stores the key as UTF-8 in a block of exactly its byte length, and returns the
				/// block position that goes into the record's key pointer.
				/// </summary>
				private long CreateStringBlock(string key, ISpaceManager sm)
				{
					lock(this)
					{
						byte[]				nBuf1				= Encoding.UTF8.GetBytes(key);
						
						ISpaceBlock			nMSA1				= sm.Allocate(nBuf1.Length);
						nMSA1.SetData(nBuf1);

						return nMSA1.Position;

					}
				}
				/// <summary>
				/// A null value is stored as a zero-length block; GetObjectBlock turns an empty
				/// block back into null.
				/// </summary>
				private long CreateObjectBlock(Object key, ISpaceManager sm)
				{
					lock(this)
					{
						byte[]				nBuf1;
						if (key != null)
						{
							nBuf1				= ObjectConverter.ObjectToBytes(key, this._Formatter);
						}
						else
						{
							nBuf1				= new byte[0];
						}
						
						ISpaceBlock				nMSA1				= sm.Allocate(nBuf1.Length);
						nMSA1.SetData(nBuf1);

						return nMSA1.Position;
					}

				}
				/// <summary>
				/// Reverses CreateStringBlock by decoding the block's bytes as UTF-8.
				/// </summary>
				private string GetStringBlock(long keyPOS, ISpaceManager sm)
				{
					lock(this)
					{
						ISpaceBlock			nMSA1				= sm.GetBlock(keyPOS);
						byte[]				nBuf1				= nMSA1.GetData();
						return Encoding.UTF8.GetString(nBuf1);

					}
				}
				private object GetObjectBlock(long keyPOS, ISpaceManager sm)
				{
					lock(this)
					{
						ISpaceBlock			nMSA1				= sm.GetBlock(keyPOS);
						byte[]				nBuf1				= nMSA1.GetData();

						if (nBuf1.Length > 0)
							return ObjectConverter.BytesToObject(nBuf1, this._Formatter);
						else
							return null;
					}

				}
				/// <summary>
				/// Rewrites the map from offset 0 and flushes, so it can be read back from offset
				/// 0.
				/// </summary>
				private void SerializeMap()
				{
					lock (this)
					{
						FileMap.Seek(0, SeekOrigin.Begin);
						new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(FileMap, _Map);
						FileMap.Flush();
					}
				}
				private void Deserialize()
				{
					lock (this)
					{
						FileMap.Seek(0, SeekOrigin.Begin);
						_Map							= (BitArray)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(FileMap);
					}

				}
				/// <summary>
				/// Rewrites the info file as an XML root element holding a single Count element,
				/// e.g. &lt;Count&gt;42&lt;/Count&gt;.
				/// </summary>
				private void SerializeCount()
				{
					lock (this)
					{
						XmlDocument								xmlDocument					= new XmlDocument();
						XmlNode										xmlRoot						= xmlDocument.CreateNode(XmlNodeType.Element, "Zendarel.BHS.Core", "");
						XmlNode										xmlCount					= xmlDocument.CreateNode(XmlNodeType.Element, "Count", "");
						xmlCount.InnerText										= _Count.ToString();
						xmlRoot.AppendChild(xmlCount);
						xmlDocument.AppendChild(xmlRoot);
						byte[]										buf						= Encoding.UTF8.GetBytes(xmlDocument.OuterXml);
						// Truncating first keeps a shorter count from leaving the tail of the old
						// text behind.
						FileInformation.SetLength(0);
						FileInformation.Write(buf, 0, buf.Length);
						FileInformation.Flush();
					}
				}
				private void DeserializeCount()
				{
					lock (this)
					{
						// Reads as many bytes as the file holds, from the stream's current
						// position. A missing Count node or a non-numeric value makes construction
						// fail.
						byte[]								buf					= new byte[(int)FileInformation.Length];
						FileInformation.Read(buf, 0, buf.Length);
						string								xml					= Encoding.UTF8.GetString(buf);
						XmlDocument							doc					= new XmlDocument();
						// With no resolver, loading the XML fetches no external resources.
						doc.XmlResolver											= null;
						doc.LoadXml(xml);
						_Count										= int.Parse(doc.SelectSingleNode("/Zendarel.BHS.Core/Count").InnerText);
					}
				}

			#endregion

		#endregion
			
		#region Public methods

			/// <summary>
			/// Probes first, so a duplicate key throws before any key or value block is allocated;
			/// the returned value is the slot index used.
			/// </summary>
			public int Insert(string key, object value)
			{
				lock(this)
				{
					if (key == null)
					{
						throw new ArgumentNullException("key");
					}
					int					nHashA			= 0;
					int					nHashB			= 0;
					int					nPickItemPos	= GetHashtablePos(key, "add", ref nHashA, ref nHashB);
					if (nPickItemPos >= 0)
					{
						long					nKeyPOS			= CreateStringBlock(key, SMKey);
						long					nValPOS			= CreateObjectBlock(value, SMValue);
						byte[]						nBuf1			= new byte[ITEMSIZE];
						// Flag 1 marks the record live; a reused removed slot is overwritten in
						// full, including its stale pointers.
						nBuf1[ENABLE_FLAG]	= 1;
						
						BitConverter.GetBytes(nHashA).CopyTo(nBuf1, HASH_A_FLAG);
						BitConverter.GetBytes(nHashB).CopyTo(nBuf1, HASH_B_FLAG);
						BitConverter.GetBytes(nValPOS).CopyTo(nBuf1, VALUE_POINTER_FLAG);
						BitConverter.GetBytes(nKeyPOS).CopyTo(nBuf1, KEY_POINTER_FLAG);
						WriteHashItem(nPickItemPos, nBuf1);
						_Count++;
						_Map[nPickItemPos]				= true;
						IsChanged							= true;
						return nPickItemPos;
					}

					// Reached when the probe returns -1, i.e. every slot holds a live record.
					throw new ArgumentOutOfRangeException("Out of range.");
				}
			}
			/// <summary>
			/// Persists the information on the disk.
			/// </summary>
			public void Flush()
			{
				lock (this)
				{
					// Writes happen only when something changed since the last Flush; the map and
					// count writes are skipped on streams that cannot seek or write, while the
					// stream flushes still run.
					if (IsChanged)
					{
						if (FileMap.CanSeek && FileMap.CanWrite)
						{
							SerializeMap();
						}
						if (FileInformation.CanSeek && FileMap.CanWrite)
						{
							SerializeCount();
						}
						FileHash.Flush();
						FileMap.Flush();
						FileInformation.Flush();
						SMKey.Flush();
						SMValue.Flush();
						// The directory is flushed after all file streams, once their buffers have
						// been pushed out.
						Dir.Flush();

						IsChanged						= false;
					}
				}

			}
			/// <summary>
			/// Flushes the buffer, and frees the resources.
			/// </summary>
			public void Close()
			{
				lock (this)
				{
					// Flushing before closing saves pending map and count changes, which the
					// opening constructor reads back.
					Flush();
					FileHash.Close();
					FileMap.Close();
					FileInformation.Close();
					SMKey.Close();
					SMValue.Close();
					Dir.Close();
				}
			}
			public void Optimize()
			{
			}


		#endregion

		#region IDictionary members
			public bool ContainsKey(object key)
			{
				return Contains(key);
			}
			public void Add(object key, object value)
			{
				// A non-string key throws InvalidCastException; a null key reaches Insert and
				// throws ArgumentNullException.
				Insert((string)key, value);
			}
			public void Clear()
			{
				lock(this)
				{
					long							nPosFileLength		= FileHash.Length;
					// Shrinking to zero and restoring the length drops the old records but keeps
					// the capacity, which the opening constructor derives from this length.
					FileHash.SetLength(0);
					FileHash.SetLength(nPosFileLength);
					
					SMKey.Clear();
					SMValue.Clear();

					_Count									= 0;
					// A new map of the same size leaves every slot marked free.
					_Map									= new BitArray(_Map.Count);
					IsChanged								= true;

				}
			}
			public bool Contains(object key)
			{
				lock (this)
				{
					// Runs a seek probe, so the key counts as present when both secondary hashes
					// match a live record.
					if (GetHashtablePos((string)key, "seek") >= 0)
					{	
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			public IDictionaryEnumerator GetEnumerator()
			{
				lock(this)
				{
					return new BigHashStorageCoreEnumerator(this);
				}
			}
			public bool IsFixedSize
			{
				get
				{
					return false;
				}
			}
			public bool IsReadOnly
			{
				get
				{
					return false;
				}
			}
			/// <summary>
			/// Builds a snapshot list by walking the enumerator once; later changes do not show in
			/// the returned collection.
			/// </summary>
			public ICollection Keys
			{
				get
				{
					lock(this)
					{
						ArrayList					nReturn				= new ArrayList();
						IDictionaryEnumerator		nEnurerator			= GetEnumerator();
						while (nEnurerator.MoveNext())
						{
							nReturn.Add(nEnurerator.Key);
						}
						return nReturn;
					}
				}
			}
			public void Remove(object key)
			{
				lock(this)
				{
					// Locates the record by probing, then releases both blocks before the slot
					// record is rewritten.
					int					nPickItemPos		= GetHashtablePos((string)key, "seek");
					if (nPickItemPos >= 0)
					{
						byte[]					nBuf1				= ReadHashItem(nPickItemPos);
						// Marks the record removed (2) rather than empty (0), so probes for other
						// keys that passed this slot keep going instead of stopping early.
						nBuf1[ENABLE_FLAG]	= 2;
						SMValue.Release(BitConverter.ToInt64(nBuf1, VALUE_POINTER_FLAG));
						SMKey.Release(BitConverter.ToInt64(nBuf1, KEY_POINTER_FLAG));
						WriteHashItem(nPickItemPos, nBuf1);
						_Count--;
						_Map[nPickItemPos]				= false;
						IsChanged							= true;
						return;
					}
					// A missing key throws here instead of being ignored.
					throw new ArgumentOutOfRangeException("Out of range. key = " + key.ToString());
				}
			}
			public ICollection Values
			{
				get
				{
					lock(this)
					{
						ArrayList					nReturn				= new ArrayList();
						// Each value costs a full probe and block read, because every key from
						// Keys is looked up again through the indexer.
						IEnumerator					nEnumerator			= Keys.GetEnumerator();
						while (nEnumerator.MoveNext())
						{
							string						nKey				= (string)nEnumerator.Current;
							nReturn.Add(this[nKey]);
						}
						return nReturn;
					}
				}
			}
			public object this[object key] 
			{
				get 
				{
					lock (this)
					{
						// A missing key throws ArgumentNullException from this getter, even when
						// the key itself is not null.
						int					j				= GetHashtablePos((string)key, "seek");
						if (j >= 0)
						{
							byte[]					nBuf1			= ReadHashItem(j);
							long					nValuePOS		= BitConverter.ToInt64(nBuf1, VALUE_POINTER_FLAG);
							return GetObjectBlock(nValuePOS, SMValue);
						}
						else
						{
							throw new ArgumentNullException("key");
						}
					}
				}
				set
				{
					lock (this)
					{
						// For an existing key, the old value block is released and a new one is
						// written. The hash codes and key block stay untouched, so only the value
						// pointer in the record changes.
						int					nHashtablePos	= GetHashtablePos((string)key, "seek");
						if (nHashtablePos >= 0)
						{
							byte[]						nBufItem		= ReadHashItem(nHashtablePos);
							SMValue.Release(BitConverter.ToInt64(nBufItem, VALUE_POINTER_FLAG));
							long						nValPOS			= CreateObjectBlock(value, SMValue);
							BitConverter.GetBytes(nValPOS).CopyTo(nBufItem, VALUE_POINTER_FLAG);
							WriteHashItem(nHashtablePos, nBufItem);
						}
						else
						{
							// A key not yet present is inserted, so the setter may also throw when
							// the table is full.
							Insert((string)key, value);
						}
						IsChanged							= true;

					}
				}
			}
			/// <summary>
			/// Writes each enumerator Current into the array from index onward; the array needs
			/// room for Count entries past index.
			/// </summary>
			public void CopyTo(Array array, int index)
			{
				lock(this)
				{
					IDictionaryEnumerator		nSource				= GetEnumerator();
					while (nSource.MoveNext())
					{
						array.SetValue(nSource.Current, index);
						index++;
					}
				}
			}
			public int Count
			{
				get
				{
					lock(this)
					{
						return _Count;
					}
				}
			}
			public bool IsSynchronized
			{
				get
				{
					lock(this)
					{
						return false;
					}
				}
			}
			/// <summary>
			/// Returns the same object every member locks on, so a caller locking SyncRoot blocks
			/// all locked members.
			/// </summary>
			public object SyncRoot
			{
				get
				{
					return this;
				}
			}
			IEnumerator IEnumerable.GetEnumerator()
			{
				lock (this)
				{
					return new BigHashStorageCoreEnumerator(this);
				}
			}



		#endregion

		#region Special methods

			/// <summary>
			/// Reads the key pointer from the given slot's record and decodes the key block it
			/// points to. The flag byte is not checked, so the Map shows which slots hold live
			/// records.
			/// </summary>
			internal string GetKeyByPos(int nHashPos)
			{
				lock(this)
				{
					long					nOffset				= nHashPos*ITEMSIZE;
					byte[]						buf					= new byte[ITEMSIZE];
					lock (this)
					{
						nOffset									= nOffset - FileHash.Position;
						FileHash.Seek(nOffset, SeekOrigin.Current);
						FileHash.Read(buf, 0, buf.Length);
					}
					long					nKeyPOS				= BitConverter.ToInt64(buf, KEY_POINTER_FLAG);
					return GetStringBlock(nKeyPOS, SMKey);
				}
			}

		#endregion

	}

}
