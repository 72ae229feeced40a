/*
 * Lays out fixed-capacity data blocks one after another in a SimpleTagStream, each starting with a
 * header of SimpleTagBlockHead.HeadSize bytes. One constructor appends a new block at the logical
 * end and writes its header; the other wraps a block already at a known position. Reads and writes
 * address the payload as block position plus HeadSize plus an index, check it against the header's
 * Size or Capacity, and seek and transfer under a lock on the shared stream, so the two stay
 * together for callers that lock the same stream.
 */
using System;
using System.IO;

using Syrenor.Helpers; // Crc32Bytes

namespace Syrenor.SpaceManagement
{
    /// <summary>
    /// バディー関連のデータ.
    /// ブロック生成時のヘッダに書き込む.
    /// </summary>
    class BuddyTagBlock
    {
        public BuddyTagBlock() { }
    }

    /// <summary>
    /// addition8 option.
    /// Non-compressed block with a 8 bytes tag at end of a block.
    /// </summary>
    class SimpleTagBlock : ISpaceBlock
    {
        long _position = 0;

        SimpleTagStream _stream = null;

        public SimpleTagBlock(SimpleTagStream stream, long position)
        {
            _stream = stream;
            _position = position;
        }

        /// <summary>
        /// Appends a new block; the lock spans from finding the end to writing the header, so two
        /// callers locking this stream cannot claim the same position.
        /// </summary>
        public SimpleTagBlock(SimpleTagStream stream, int size)
        {
            lock (stream)
            {
                // Request a new block 
                stream.Seek(0, SeekOrigin.End);
                // Seeking to End on a SimpleTagStream lands at its logical length, so the block
                // starts right after the last block and before the hidden end tag.
                _position = stream.Position;
                _stream = stream;

                // extends size.
                var length = (long)SimpleTagBlockHead.HeadSize + size;
                // The length added, and stored in the header, counts the header too: for size 100
                // it is HeadSize + 100.
                _stream.SetLength(_stream.Length + length);

                // make header.
                var btHead /*[siteKeyLen,1]*/
                    = new byte[SimpleTagBlockHead.HeadSize];
                // Header layout: byte 0 is 1, bytes 1 to 8 hold the total length as a long, bytes
                // 9 to 12 an int 0, and the checksum is placed from byte 13.
                btHead[0] = 1;
                BitConverter.GetBytes(length).CopyTo(btHead, 1);
                BitConverter.GetBytes(0).CopyTo(btHead, 9);
                // The checksum input is the block position followed by the header, summed over its
                // first HeadSize bytes, so the same header bytes at another offset give a
                // different checksum.
                var btPos_Head = new byte[btHead.Length + 8];
                BitConverter.GetBytes(_position).CopyTo(btPos_Head, 0);
                btHead.CopyTo(btPos_Head, 8);
                var btChecksum = CrcHelper.Crc32Bytes(btPos_Head, 0, SimpleTagBlockHead.HeadSize);
                btChecksum.CopyTo(btHead, 13);

                // Write into stream.
                _stream.Seek(_position - _stream.Position, SeekOrigin.Current);
                // The relative seek just before moves back from the logical end to the block
                // start, where the header is written.
                _stream.Write(btHead, 0, btHead.Length);
            }
        }

        public ISpaceBlockHead Header
        {
            // A new head object is built over the stream and position on every access.
            get { return new SimpleTagBlockHead(_stream, _position); }
        }

        public long Position { get { return _position; } }

        public byte[] GetData()
        {
            lock (_stream)
            {
                var values = new byte[Header.Size];
                _stream.Seek(_position + SimpleTagBlockHead.HeadSize - _stream.Position, SeekOrigin.Current);
                _stream.Read(values, 0, values.Length);
                return values;
            }
        }

        public byte[] GetData(int index)
        {
            var size = Header.Size;
            // An index equal to Size is allowed and yields an empty array.
            if (index <= size)
            {
                var values = new byte[size - index];
                lock (_stream)
                {
                    _stream.Seek(_position + SimpleTagBlockHead.HeadSize + index - _stream.Position, SeekOrigin.Current);
                    _stream.Read(values, 0, values.Length);
                    return values;
                }
            }
            else
                throw new ArgumentOutOfRangeException("index out of range.");
        }

        public byte[] GetData(int index, int length)
        {
            // Length is clipped to what the payload holds: with Size 10, GetData(8, 5) returns 2
            // bytes.
            if (index + length > Header.Size)
                length = Header.Size - index;
            var values = new byte[length];
            lock (_stream)
            {
                _stream.Seek(_position + SimpleTagBlockHead.HeadSize + index - _stream.Position, SeekOrigin.Current);
                _stream.Read(values, 0, values.Length);
                return values;
            }
        }

        public void SetData(byte[] data)
        {
            // Checked against Capacity, not Size; afterwards Size becomes data.Length, so a
            // shorter write shrinks the readable payload.
            if (data.Length <= Header.Capacity)
            {
                lock (_stream)
                {
                    _stream.Seek(_position + SimpleTagBlockHead.HeadSize - _stream.Position, SeekOrigin.Current);
                    _stream.Write(data, 0, data.Length);
                }
                (Header as SimpleTagBlockHead).Size = data.Length;
            }
            else
                throw new ArgumentOutOfRangeException("Out of block _capacity.");
        }

        public void SetData(byte[] data, int index)
        {
            if (data.Length + index <= Header.Capacity)
            {
                lock (_stream)
                {
                    _stream.Seek(_position + SimpleTagBlockHead.HeadSize + index - _stream.Position, SeekOrigin.Current);
                    _stream.Write(data, 0, data.Length);
                }
                // Size only grows: with Size 10, writing 4 bytes at index 8 sets it to 12, while
                // writing them at index 2 leaves it at 10.
                if (Header.Size < index + data.Length)
                    (Header as SimpleTagBlockHead).Size = index + data.Length;
            }
            else
                throw new ArgumentOutOfRangeException("Out of block _capacity.");
        }

        public void SetData(byte[] data, int sourceIndex, int index, int length)
        {
            if (index + length <= Header.Capacity)
            {
                lock (_stream)
                {
                    _stream.Seek(_position + SimpleTagBlockHead.HeadSize + index - _stream.Position, SeekOrigin.Current);
                    _stream.Write(data, sourceIndex, length);
                }
                if (Header.Size < index + length)
                    (Header as SimpleTagBlockHead).Size = index + length;
            }
            else
                throw new ArgumentOutOfRangeException("index and length are out of range.");
        }

        /// <summary>
        /// Flushing the SimpleTagStream also rewrites its end tag.
        /// </summary>
        public void Flush()
        {
            _stream.Flush();
        }
    }
}
