/*
 * Manages space in one stream wrapped in a SimpleTagStream, handing out SimpleTagBlock views
 * either by allocating a new block of a given size or by opening the block at a byte offset.
 * Freeing a block only clears the Used flag in its head. Enumeration walks the blocks from offset
 * 0 through SpaceBlockEnumerator. Cloning flushes, copies the whole stream into a new one and
 * wraps the copy in a new SimpleTag.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Syrenor.Helpers;

namespace Syrenor.SpaceManagement
{
    class SimpleTag : ISpaceManager
    {
        private SimpleTagStream _stream;

        public SimpleTag(Stream stream)
        {
            _stream = new SimpleTagStream(stream);
        }

        #region ISpaceManager Members

        public bool CanRead
        {
            get { return _stream.CanRead; }
        }

        public bool CanSeek
        {
            get { return _stream.CanSeek; }
        }

        public bool CanWrite
        {
            get { return _stream.CanWrite; }
        }

        public long StreamLength
        {
            get { return _stream.Length; }
        }

        public ISpaceBlock Allocate(int size)
        {
            lock (_stream) // we have to wait every other thread.
                return new SimpleTagBlock(_stream, size);
        }

        public ISpaceBlock GetBlock(long position)
        {
            return new SimpleTagBlock(_stream, position);
        }

        /// <summary>
        /// Nothing is erased here: the Used setter rewrites the flag byte and the head checksum,
        /// and the block keeps its size and its place in the stream.
        /// </summary>
        public void Release(ISpaceBlock block)
        {
            (block.Header as SimpleTagBlockHead).Used = false;
        }

        public void Release(long position)
        {
            ISpaceBlock block = GetBlock(position);
            Release(block);
        }

        public void Flush()
        {
            _stream.Flush();
        }

        public void Clear()
        {
            // After truncation StreamLength is 0, so enumeration yields no blocks.
            _stream.SetLength(0L);
        }

        public void Close()
        {
            _stream.Close();
        }

        public ISpaceManager Clone()
        {
            MemoryStream stream = new MemoryStream();
            return Clone(stream);
        }

        public ISpaceManager Clone(string filename)
        {
            // FileMode.Create overwrites an existing file, and FileShare.None keeps other handles
            // off it while it is open.
            FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            return Clone(fs);
        }

        public ISpaceManager Clone(Stream newStream)
        {
            Flush();
            StreamHelper.CloneStream(_stream, newStream);
            return new SimpleTag(newStream);
        }

        #endregion

        #region IEnumerable<ISpaceBlock> Members

        public IEnumerator<ISpaceBlock> GetEnumerator()
        {
            return new SpaceBlockEnumerator(this);
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new SpaceBlockEnumerator(this);
        }

        #endregion
    }
}
