using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Syrenor.IO
{
    /// <summary>
    /// Class for accessing a directory in the physical file system
    /// </summary>
    class PhysicalDirectory : IDirectory
    {
        DirectoryInfo dir;

        /// <summary>
        /// Construct an instance of PhysicalDirectory
        /// </summary>
        /// <param name="path">The physical path of the directory</param>
        public PhysicalDirectory(string path) : this(new DirectoryInfo(path))
        {
        }

        /// <summary>
        /// Constructs an instance of PhysicalDirectory
        /// </summary>
        /// <param name="info">DirectoryInfo of physical directory</param>
        public PhysicalDirectory(DirectoryInfo info)
        {
            dir = info;
            // Creating the folder here means every instance points at a folder that existed when
            // it was built, so later calls can assume it is there.
            if (!dir.Exists) dir.Create();
        }

        /// <summary>
        /// Gets the path of the directory
        /// </summary>
        public string Path { get { return dir.FullName; } }

        /// <summary>
        /// Gets the names of the files in this directory
        /// </summary>
        public string[] FileNames
        {
            // Returns bare names, not full paths, so callers pass them back to Open or Delete in
            // this same directory. An empty folder gives an empty array.
            get
            {
                var result = new List<string>();
                var fileinfos = dir.GetFiles();
                for(int i=0; i<fileinfos.Length; i++)
                {
                    var info = fileinfos[i];
                    result.Add(info.Name);
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// GEts the number of files in this directory
        /// </summary>
        public int FileCount { get { return FileNames.Length; } }

        /// <summary>
        /// Gets the number of directories in this directory
        /// </summary>
        public int DirectoryCount { get { return DirectoryNames.Length; } }

       /// <summary>
       /// Gets the names of the directories in this directory
       /// </summary>
        public string[] DirectoryNames
        {
            // Names only, one level deep; nested folders are not listed.
            get
            {
                var result = new List<string>();
                var directoryinfos = dir.GetDirectories();
                for (int i = 0; i < directoryinfos.Length; i++)
                {
                    var info = directoryinfos[i];
                    result.Add(info.Name);
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// Search for files in this directory
        /// </summary>
        /// <param name="searchPattern">The filter expression</param>
        public string[] SearchFiles(string searchPattern)
        {
            var result = new List<string>();
            // The pattern follows the usual Windows wildcard rules of GetFiles, such as "*.xml".
            // The result is names only, like FileNames.
            var fileinfos = dir.GetFiles(searchPattern);
            for (int i = 0; i < fileinfos.Length; i++)
            {
                var info = fileinfos[i];
                result.Add(info.Name);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Search for directories in this directory
        /// </summary>
        /// <param name="searchPattern">The filter expression</param>
        public string[] SearchDirectories(string searchPattern)
        {
            var result = new List<string>();
            var directoryinfos = dir.GetDirectories(searchPattern);
            for (int i = 0; i < directoryinfos.Length; i++)
            {
                var info = directoryinfos[i];
                result.Add(info.Name);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Create a new file and open
        /// </summary>
        /// <param name="filename">The name of the file to create</param>
        public Stream New(string filename)
        {
            return New(filename, true);
        }

        /// <summary>
        /// Create a new file and open
        /// </summary>
        /// <param name="filename">The name of the file to create</param>
        /// <param name="overwrite">Set this to true if the file can exist</param>
        public Stream New(string filename, bool overwrite)
        {
            // A filename holding a backslash, such as "sub\\a.xml", points below this folder,
            // which is why the parent folder is created first.
            var path = dir.FullName + "\\" + filename;
            var info = new FileInfo(path);
            // The parent of a nested filename may not exist yet, and FileStream would throw
            // without it.
            if(!info.Directory.Exists)
            {
                info.Directory.Create();
            }
            // CreateNew throws if the file already exists, while Create truncates an existing file
            // to zero length.
            if (!overwrite) return new FileStream(path, FileMode.CreateNew);
            else return new FileStream(path, FileMode.Create);
        }

        /// <summary>
        /// Create a new sub directory in this directory
        /// </summary>
        /// <param name="dirname">The name of the sub directory</param>
        public IDirectory NewDirectory(string dirname)
        {
            // CreateSubdirectory returns the folder even when it already exists, so this does not
            // throw for a duplicate name.
            var newDir = dir.CreateSubdirectory(dirname);
            return new PhysicalDirectory(newDir);
        }

        /// <summary>
        /// Open an existing file
        /// </summary>
        /// <param name="filename">The name of the file to open</param>
        public Stream Open(string filename)
        {
            // 0x8000 gives a 32768-byte buffer.
            return Open(filename, 0x8000);
        }

        /// <summary>
        /// Open an existing file
        /// </summary>
        /// <param name="filename">The name of the file to open</param>
        public Stream Open(string filename, int bufferSize)
        {
            var path = dir.FullName + "\\" + filename;
            // FileShare.None locks the file for the life of the stream, so a second Open of the
            // same file throws until the first stream is disposed.
            return new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None, bufferSize);
        }

        /// <summary>
        /// Opens an existing directory
        /// </summary>
        /// <param name="dirname">The name of the directory</param>
        public IDirectory OpenDirectory(string dirname)
        {
            var path = dir.FullName + "\\" + dirname;
            // The constructor creates the folder when it is missing, so opening a folder that is
            // not there creates it.
            return new PhysicalDirectory(path);
        }

        /// <summary>
        /// Open a file if it exists, otherwise create a new file
        /// </summary>
        /// <param name="filename">The name of the file to open or create</param>
        public Stream OpenOrNew(string filename)
        {
            return OpenOrNew(filename, 0x8000);
        }

        /// <summary>
        /// Open a file if it exists, otherwise create a new file
        /// </summary>
        /// <param name="filename">THe name of the file to open or create</param>
        public Stream OpenOrNew(string filename, int bufferSize)
        {
            var path = dir.FullName + "\\" + filename;
            // If the file is removed between this check and the open, Open throws.
            if (File.Exists(path))
            {
                return Open(filename, bufferSize);
            }
            // This creates the file with overwrite set and takes the default buffer size, not
            // bufferSize.
            return New(filename);
        }

        /// <summary>
        /// Opens an directory if it exists, otherwise creates a new directory
        /// </summary>
        /// <param name="dirname">The name of the directory</param>
        public IDirectory OpenOrNewDirectory(string dirname)
        {
            var path = dir.FullName + "\\" + dirname;
            // The test uses dirname alone, so it is resolved against the process working directory
            // rather than this folder. Both branches end with the folder present.
            if (Directory.Exists(dirname))
            {
                return OpenDirectory(dirname);
            }
            return NewDirectory(dirname);
        }

        /// <summary>
        /// Delete an existing file
        /// </summary>
        /// <param name="filename">The name of the file to delete</param>
        public void Delete(string filename)
        {
            var path = dir.FullName + "\\" + filename;
            // File.Delete does not throw when the file is absent.
            File.Delete(path);
        }

        /// <summary>
        /// Deletes an existing directory
        /// </summary>
        /// <param name="dirname">The name of the directory to delete</param>
        public void DeleteDirectory(string dirname)
        {
            var path = dir.FullName + "\\" + dirname;
            // The recursive flag deletes all contents; it throws if the folder does not exist.
            Directory.Delete(path, true);
        }

        /// <summary>
        /// Check if file exists
        /// </summary>
        /// <param name="filename">The name of the file to check</param>
        public bool Exists(string filename)
        {
            var path = dir.FullName + "\\" + filename;
            return File.Exists(path);
        }

        /// <summary>
        /// Checks if directory exists
        /// </summary>
        /// <param name="dirname">The name of the directory to check</param>
        public bool ExistsDirectory(string dirname)
        {
            var path = dir.FullName + "\\" + dirname;
            return Directory.Exists(path);
        }

        /// <summary>
        /// Not needed for a physical directory
        /// </summary>
        public void Flush() { }

        /// <summary>
        /// Not needed for a physical directory
        /// </summary>
        public void Close() { }

        /// <summary>
        /// Not supported
        /// </summary>
        public IDirectory Clone()
        {
            // This returns null where the other Clone overloads throw, so callers must check for
            // null.
            return null;
        }

        /// <summary>
        /// Not supported
        /// </summary>
        public IDirectory Clone(string filename)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported
        /// </summary>
        public IDirectory Clone(Stream newStream)
        {
            throw new NotSupportedException();
        }
    }
}
