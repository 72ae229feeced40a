/*
 * Keeps a case-insensitive table of named streams inside one space-managed stream. Subdirectories
 * are entries whose names start with "@", and each is opened as a nested instance over its entry's
 * stream. Both constructors find the table through the block at position 0, whose first eight
 * bytes hold the position of the block that carries the serialized table. Flush does the reverse:
 * it writes the table to a new block and repoints block 0. Create, open and delete go through
 * three private helpers under a lock on the instance, and table changes reach the store through
 * Flush, which Close and every Clone call first.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Syrenor.IO
{
	class LogicDirectory : IDirectory
	{
		/// <summary>
		/// Wildcard mark that search patterns turn into ".*".
		/// </summary>
		private const string format = "*";
		/// <summary>
		/// Size requested for the directory block whose first eight bytes hold the table pointer.
		/// </summary>
		private const int blockSize = 256;
		/// <summary>
		/// Capacity requested for the first block of each new file or subdirectory entry.
		/// </summary>
		private const int blockCapacity = 65536;
		
		private LogicDirectoryInfo directoryInfo;
		private Syrenor.SpaceManagement.ISpaceBlock directoryBlock;
		private Syrenor.SpaceManagement.ISpaceManager spaceManager;
		private Stream directoryStream;
		
		public LogicDirectory(Stream stream)
		{
			directoryStream=stream;
			
			if(!this.Verify(stream))
			{
				throw new ArgumentException("Stream is invalid.");
			}
			
			// Rewinds the stream so the space manager is built from its start.
			stream.Seek(0,SeekOrigin.Begin);
			
			spaceManager=new Syrenor.SpaceManagement.SimpleTag(stream);
			
			// An empty store gets a fresh table marked Modified, so the first Flush writes it even
			// if nothing is added. The block allocated here is the first in the store, and
			// reopening looks for it at position 0.
			if(spaceManager.StreamLength==0)
			{
				directoryInfo=new LogicDirectoryInfo();
				directoryInfo.Modified=true;
				
				directoryBlock=spaceManager.Allocate(blockSize);
			}
			else
			{
				directoryBlock=spaceManager.GetBlock(0);
				// A zero-sized directory block has no table pointer yet, so the table starts
				// empty.
				if(directoryBlock.Header.Size>0)
				{
					byte[] directoryBlockData=directoryBlock.GetData(0,8);
					// The pointer is stored with BitConverter, so it uses the machine's byte order
					// on both write and read.
					long positionOfDirInfo=BitConverter.ToInt64(directoryBlockData,0);
					
					byte[] directoryInfoBuf=spaceManager.GetBlock(positionOfDirInfo).GetData();
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ms.Write(directoryInfoBuf, 0, directoryInfoBuf.Length);
                        BinaryFormatter f = new BinaryFormatter();
                        // The binder limits which types the stored bytes may name. A type outside
                        // that set raises SerializationException from Deserialize.
                        f.Binder = new DirectoryInfoBinder();
                        ms.Seek(0, SeekOrigin.Begin);
                        // The "as" cast leaves the table null if the root object is of another
                        // allowed type.
                        directoryInfo = f.Deserialize(ms) as LogicDirectoryInfo;
                        directoryInfoBuf = null;
                    }
				}
				else
				{
					directoryInfo=new LogicDirectoryInfo();
				}
			}
		}
		
		/// <summary>
		/// Used by the Clone overloads over an already-built space manager. directoryStream stays
		/// null here, so Path reports "Unknow Path".
		/// </summary>
		internal LogicDirectory(Syrenor.SpaceManagement.ISpaceManager spaceManager)
		{
			this.spaceManager=spaceManager;
			
			if(this.spaceManager.StreamLength==0)
			{
				directoryInfo=new LogicDirectoryInfo();
				directoryBlock=spaceManager.Allocate(blockSize);
			}
			else
			{
				directoryBlock=spaceManager.GetBlock(0);
				byte[] directoryBlockData=directoryBlock.GetData(0,8);
				long positionOfDirInfo=BitConverter.ToInt64(directoryBlockData,0);
				
				byte[] directoryInfoBuf=spaceManager.GetBlock(positionOfDirInfo).GetData();

                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(directoryInfoBuf, 0, directoryInfoBuf.Length);
                    BinaryFormatter f = new BinaryFormatter();
                    f.Binder = new DirectoryInfoBinder();
                    ms.Seek(0, SeekOrigin.Begin);
                    directoryInfo = f.Deserialize(ms) as LogicDirectoryInfo;
                    directoryInfoBuf = null;                    
                }
			}
		}
		
		#region privates

		private Stream CreateStreamByName(string filename,bool overwrite)
		{
			return CreateStreamByName(filename,blockCapacity,overwrite);
		}
		
		/// <summary>
		/// Under the lock, a name that exists is either refused or first released. The new entry
		/// then records the block's position, its reported capacity and the running offset. For
		/// example, a block reporting 65536 gives Capacity 65536 and BlockOffset [65536]. The open
		/// stream is returned over that entry.
		/// </summary>
		private Stream CreateStreamByName(string filename,int capacity,bool overwrite)
		{ 
			lock(this)
			{
				filename=filename.ToLower().Trim();
				
				if(directoryInfo.ContainsKey(filename))
				{
					if(!overwrite)
					{
						throw new IOException("A same file exists.");
					}
					// Overwriting releases every block of the old entry before the new block is
					// allocated.
					RemoveStreamByName(filename);
				}
				
				Syrenor.SpaceManagement.ISpaceBlock block=spaceManager.Allocate(capacity);
				directoryInfo.Add(filename,new LogicStreamInfo());
				directoryInfo[filename].Add(block.Position);
				directoryInfo[filename].Capacity+=block.Header.Capacity;
				directoryInfo[filename].BlockOffset.Add(directoryInfo[filename].Capacity);

				Stream s=OpenStreamByName(filename);
				return s;
			}
		}
		
		/// <summary>
		/// Frees every block position recorded for the entry and then drops it from the table. A
		/// missing name raises IOException. Delete, DeleteDirectory and overwriting creation all
		/// end here.
		/// </summary>
		private void RemoveStreamByName(string name)
		{
	             lock(this)
				{
					name=name.ToLower().Trim();
					
					if(directoryInfo.ContainsKey(name))
					{
						foreach(long blockPosition in directoryInfo[name])
						{
							spaceManager.Release(blockPosition);
						}
						
						directoryInfo.Remove(name);
					}
					else
					{
						throw new IOException("No such file.");
					}
				}
		}
		
		/// <summary>
		/// Gives the new LogicStream the entry's own LogicStreamInfo, taken from the table, along
		/// with the shared space manager.
		/// </summary>
		private Stream OpenStreamByName(string name)
		{
	     lock(this)
				{
					name=name.ToLower().Trim();
					
					LogicStreamInfo cells=null;
					if(directoryInfo.ContainsKey(name))
					{
						cells=directoryInfo[name];
					}
					else
					{
						throw new IOException("No such file.");
					}
					
					Stream stream=new LogicStream(name,spaceManager,cells);
					return stream;
				}
		}
		
		#endregion
		
		#region IDirectory members

		public string Path
		{
			get
			{
				// Only the public constructor sets directoryStream. Other stream types, or a null
				// stream, fall through to the last branch.
				if(directoryStream is MemoryStream)
				{
					return "In Memory";
				}
				else if(directoryStream is FileStream)
				{
					return (directoryStream as FileStream).Name;
				}
				else
				{
					return "Unknow Path";
				}
			}
		}

        private static bool IsFileName(string s)
        {
            return !s.StartsWith("@");
        }

		public string[] FileNames
		{
			get
			{
	             lock(this)
					{
						// Copies the keys under the lock, so the returned array is a snapshot that
						// later table changes do not alter.
						List<string> ret=new List<string>(directoryInfo.Keys);
						ret=ret.FindAll(IsFileName);
						return ret.ToArray();
					}
			}
		}

		/// <summary>
		/// Builds the full filtered name list on each call just to count it.
		/// </summary>
		public int FileCount
		{
			get
			{
				return this.FileNames.Length;
			}
		}
		
		public int DirectoryCount
		{
			get
			{
				return this.DirectoryNames.Length;
			}
		}
		
        private static bool IsDirectoryName(string s)
        {
            return s.StartsWith("@");
        }

		public string[] DirectoryNames
		{
			get
			{
	             lock(this)
					{
						List<string> ret=new List<string>(directoryInfo.Keys);
						ret=ret.FindAll(IsDirectoryName);
						return ret.ToArray();
					}
			}
		}
		
		public string[] SearchFiles(string searchPattern)
		{
	             lock(this)
				{
	
					List<string> result=new List<string>();
	
					// Escapes the whole pattern and then turns each escaped "*" into ".*". For
					// example, "*.txt" becomes "^.*\.txt$" and matches "Notes.TXT"
					// case-insensitively, while "?" and other characters match only themselves.
					Regex r=new Regex("^"+Regex.Escape(searchPattern).Replace(Regex.Escape(format),".*")+"$",RegexOptions.IgnoreCase|RegexOptions.Compiled);
					
					foreach(string s in this.FileNames)
					{
						if(r.Match(s).Success)
						{
							result.Add(s);
						}
					}
					
					return result.ToArray();
				}
		}
		
		public string[] SearchDirectories(string searchPattern)
		{
	             lock(this)
				{
	
					List<string> result=new List<string>();
	
					// Directory names are listed with their @ mark, which the pattern need not give.
					Regex r=new Regex("^@?"+Regex.Escape(searchPattern).Replace(Regex.Escape(format),".*")+"$",RegexOptions.IgnoreCase|RegexOptions.Compiled);
					foreach(string s in this.DirectoryNames)
					{
						if(r.Match(s).Success)
						{
							result.Add(s);
						}
					}
					
					return result.ToArray();
				}
		}

		public Stream New(string filename)
		{
			return New(filename,true);
		}

		/// <summary>
		/// The name is checked for forbidden characters before the lookup. The stored key is the
		/// lower-cased, trimmed name.
		/// </summary>
		public Stream New(string filename,bool overwrite)
		{
			if(!this.checkNameLagel(filename))
			{
				throw new Exception("File or directory name is error.");
			}
			
			return CreateStreamByName(filename,overwrite);
		}
		
		public IDirectory NewDirectory(string dirname)
		{
			if(!this.checkNameLagel(dirname))
			{
				throw new Exception("File or directory name is error.");
			}
			
			// Creation never overwrites here, so an existing subdirectory of the same name raises
			// IOException.
			Stream s=CreateStreamByName("@"+dirname,false);
			return new LogicDirectory(s);
		}
		
		public Stream Open(string filename)
		{
			if(!this.checkNameLagel(filename))
			{
				throw new Exception("File or directory name is error.");
			}
			
			return Open(filename,32*1024);
		}
		
		public Stream Open(string filename,int bufferSize)
		{
			if(!this.checkNameLagel(filename))
			{
				throw new Exception("File or directory name is error.");
			}
			
			return OpenStreamByName(filename);
		}
		
		public IDirectory OpenDirectory(string dirname)
		{
			if(!this.checkNameLagel(dirname))
			{
				throw new Exception("File or directory name is error.");
			}
			
			Stream s=Open("@"+dirname);
			return new LogicDirectory(s);
		}
		
		public Stream OpenOrNew(string filename)
		{
			if(!this.checkNameLagel(filename))
			{
				throw new Exception("File or directory name is error.");
			}
			
			return OpenOrNew(filename,32*1024);
		}

		public Stream OpenOrNew(string filename,int bufferSize)
		{
			if(!this.checkNameLagel(filename))
			{
				throw new Exception("File or directory name is error.");
			}
			
			// When the name is absent, New overwrites by default, but since the name was just
			// checked as absent nothing is replaced.
			if(this.Exists(filename))
			{
				return Open(filename,bufferSize);
			}
			else
			{
				return New(filename);
			}
		}
		
		public IDirectory OpenOrNewDirectory(string dirname)
		{
			if(this.ExistsDirectory(dirname))
			{
				return OpenDirectory(dirname);
			}
			else
			{
				return NewDirectory(dirname);
			}
		}
		
		public void Delete(string filename)
		{
			if(!this.checkNameLagel(filename))
			{
				throw new Exception("File or directory name is error.");
			}
			
			RemoveStreamByName(filename);
		}
		
		/// <summary>
		/// The subdirectory's own table and files live inside this entry's stream, so releasing its
		/// blocks discards them together.
		/// </summary>
		public void DeleteDirectory(string dirname)
		{
			this.RemoveStreamByName("@"+dirname);
		}
		
		public bool Exists(string filename)
		{
			if(!this.checkNameLagel(filename))
			{
				throw new Exception("File or directory name is error.");
			}
			
	             lock(this)
				{
					return directoryInfo.ContainsKey(filename.ToLower().Trim());
				}
		}
		
		public bool ExistsDirectory(string dirname)
		{
	             lock(this)
				{
					return directoryInfo.ContainsKey("@"+dirname.ToLower().Trim());
				}
		}
		
		/// <summary>
		/// Does nothing to the table unless Modified is set, but still flushes the space manager.
		/// The table is serialized first, then the old table block is released, a new one is
		/// allocated and written, and block 0 is repointed to it.
		/// </summary>
		public void Flush()
		{
			lock(this)
			{
				{
					if(this.directoryInfo.Modified)
	                {
						this.directoryInfo.Modified=false;

                        byte[] buf;
                        using (MemoryStream ms = new MemoryStream())
                        {
                            BinaryFormatter f = new BinaryFormatter();
                            f.Serialize(ms, directoryInfo);
                            buf = ms.ToArray();
                        }
						
						if(directoryBlock.Header.Size>0)
						{
							byte[] directoryBlockDataRead=directoryBlock.GetData(0,8);
							long positionOfDirInfo=BitConverter.ToInt64(directoryBlockDataRead,0);
							// A pointer of zero would name the directory block itself, which must
							// never be released.
							if(positionOfDirInfo>0)
							{
								spaceManager.Release(positionOfDirInfo);
							}
						}

						Syrenor.SpaceManagement.ISpaceBlock tmp=spaceManager.Allocate(buf.Length);
						
						tmp.SetData(buf);
                        buf = null;
						
						byte[] directoryBlockDataWrite=BitConverter.GetBytes(tmp.Position);
						directoryBlock.SetData(directoryBlockDataWrite,0);
						
						// The table block is flushed before the directory block, so the stored
						// pointer is written only after the block it names.
						tmp.Flush();
						directoryBlock.Flush();
	                }
					
					this.spaceManager.Flush();
				}
			}
		}
		
		public void Close()
		{
	            lock(this)
				{
					// Flushes the table while the space manager is still open, because Close ends
					// all use of it.
					this.Flush();
					spaceManager.Close();
				}
		}
		
		public IDirectory Clone()
		{
	             lock(this)
				{	
					// Flushes first so the copied store holds the current table, which the
					// internal constructor then reads back through block 0.
					this.Flush();
					Syrenor.SpaceManagement.ISpaceManager cloneSM=this.spaceManager.Clone();
					return new LogicDirectory(cloneSM);
				}
		}
		
		public IDirectory Clone(string filename)
		{
	             lock(this)
				{
					this.Flush();
					Syrenor.SpaceManagement.ISpaceManager cloneSM=this.spaceManager.Clone(filename);
					return new LogicDirectory(cloneSM);
				}
		}
		
		public IDirectory Clone(Stream newStream)
		{
	            lock(this)
				{
					this.Flush();
					Syrenor.SpaceManagement.ISpaceManager cloneSM=this.spaceManager.Clone(newStream);
					return new LogicDirectory(cloneSM);
				}
		}
		
		#endregion

		/// <summary>
		/// Rejects any name containing a backslash, slash, colon, asterisk, question mark, double
		/// quote, less-than, greater-than or pipe sign. For example, "a/b" fails, while an empty
		/// name passes.
		/// </summary>
		private bool checkNameLagel(string name)
		{
			return !Regex.Match(name,"\\\\|/|\\:|\\*|\\?|\\\"|\\<|\\>|\\|").Success;
		}
		
		private bool Verify(Stream stream)
		{
			return true;
		}

		/// <summary>
		/// The directory block may name only the file table's own types and the generic
		/// collections of them that it holds; any other type is refused.
		/// </summary>
		private sealed class DirectoryInfoBinder : SerializationBinder
		{
			/// <summary>
			/// Resolves the assembly-qualified name with Type.GetType. An unresolvable name is
			/// refused the same way as a type outside the allowed set.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type=Type.GetType(Assembly.CreateQualifiedName(assemblyName,typeName));
				if(type==null || !IsAllowed(type))
				{
					throw new SerializationException("Type not allowed in a directory block: "+typeName);
				}
				return type;
			}

			/// <summary>
			/// Checks types recursively: arrays by their element type, and generic collections from
			/// the core library only when every type argument also passes. For example,
			/// List&lt;long&gt;[] passes, while a generic type from any other namespace fails.
			/// </summary>
			private static bool IsAllowed(Type type)
			{
				if(type.IsArray)
				{
					return IsAllowed(type.GetElementType());
				}
				if(type==typeof(LogicDirectoryInfo) || type==typeof(LogicStreamInfo) || type.IsPrimitive || type==typeof(string))
				{
					return true;
				}
				if(!type.IsGenericType || type.Assembly!=typeof(object).Assembly || type.Namespace!="System.Collections.Generic")
				{
					return false;
				}
				foreach(Type argument in type.GetGenericArguments())
				{
					if(!IsAllowed(argument))
					{
						return false;
					}
				}
				return true;
			}
		}
	}
}
