using System.IO;

namespace Syrenor.IO
{
    /// <summary>
    /// A folder of named streams and sub-folders, on disk (PhysicalDirectory) or inside one file
    /// (LogicDirectory).
    /// </summary>
    interface IDirectory
    {
        string Path { get; }

        string[] DirectoryNames { get; }

        int FileCount { get; }

        Stream New(string filename);

        Stream New(string filename, bool overwrite);

        IDirectory NewDirectory(string dirname);

        Stream Open(string filename);

        IDirectory OpenDirectory(string dirname);

        Stream OpenOrNew(string filename);

        bool Exists(string filename);

        bool ExistsDirectory(string dirname);

        void Flush();

        void Close();
    }
}
