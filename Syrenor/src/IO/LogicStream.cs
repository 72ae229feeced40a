#region

using System;
using System.Collections.Generic;
using System.IO;
using Syrenor.Helpers;
using Syrenor.SpaceManagement;

#endregion

namespace Syrenor.IO
{
    /// <summary>
    ///   Provides a Stream for a logic file on a System.
    /// </summary>
    internal sealed class LogicStream : Stream
    {
        #region Fields

        /// <summary>
        ///   Size of 1mb.
        /// </summary>
        private const int _FC = 1048576;

        /// <summary>
        ///   The file name.
        /// </summary>
        private string _FN = "";

        /// <summary>
        ///   Space manager.
        /// </summary>
        private ISpaceManager _SM;

        /// <summary>
        ///   List of space block.
        /// </summary>
        private List<ISpaceBlock> _SL;

        /// <summary>
        ///   Stream information.
        /// </summary>
        private LogicStreamInfo _SI;

        /// <summary>
        ///   Stream position.
        /// </summary>
        private long _P;

        /// <summary>
        ///   Is disposed.
        /// </summary>
        private bool _ID;

        /// <summary>
        ///   Zero-filled buffer used to expand the stream.
        /// </summary>
        private byte[] _SB = new byte[32768];

        #endregion

        #region Properties

        public string FileName
        {
            get { return this._FN; }
        }

        public override bool CanRead
        {
            get
            {
                if (_ID)
                    return false;
                return _SM.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                if (_ID)
                    return false;
                return _SM.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                if (_ID)
                    return false;
                return _SM.CanWrite;
            }
        }

        public override long Length
        {
            get
            {
                if (_ID)
                    throw new IOException("Stream has been closed.");
                return _SI.Length;
            }
        }

        public override long Position
        {
            get
            {
                if (_ID)
                    throw new IOException("Stream has been closed.");
                return _P;
            }
            set
            {
                if (_ID)
                    throw new IOException("Stream has been closed.");
                _P = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///   Opens the file with the specified name and logic stream information.
        /// </summary>
        /// <param name="filename"> The file name. </param>
        /// <param name="streamInfo"> The logic stream information. </param>
        /// <param name="spaceManager"> The space manager holding the blocks. </param>
        internal LogicStream(string filename, ISpaceManager spaceManager, LogicStreamInfo streamInfo)
        {
            // Blocks are read under the space manager lock in the order the stream information
            // enumerates them, so list index i is the i-th block of the logical file and matches
            // BlockOffset[i].
            this._FN = filename;
            this._SM = spaceManager;
            this._SI = streamInfo;
            this._SL = new List<ISpaceBlock>();

            // Lock the space manager :
            lock (this._SM)
            {
                foreach (long position in this._SI)
                    this._SL.Add(this._SM.GetBlock(position));

                this._P = 0;
            } // End of lock for space manager.

            return;
        } // End of LogicStream().

        /// <summary>
        /// Blocks are flushed only when the stream information is marked modified, so a stream that
        /// was only read writes nothing back.
        /// </summary>
        public override void Flush()
        {
            // If the stream is modified :
            if (_SI.Modified)
            {
                foreach (ISpaceBlock spaceBlock in this._SL)
                    spaceBlock.Flush();
            } // End of 'if' statement.
        } // End of Flush().

        public override int Read(byte[] buffer, int offset, int count)
        {
            // If not opened :
            if (_ID)
                throw new IOException("File not open.");

            // Check arguments :
            if (buffer == null)
                throw new ArgumentNullException("buffer.");
            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset.");
            if (count < 0)
                throw new ArgumentOutOfRangeException("count.");
            if (buffer.Length - offset < count)
                throw new ArgumentException("invalid arguments.");

            // CanRead is checked after the argument checks, so a disposed stream reports "File not
            // open." and not an unsupported read.
            if (CanRead == false)
                throw new IOException("Read not support.");

            // Lock the space manager and following statements :
            lock (_SM)
            {
                // Reads the first space block :
                LogicStreamBlockPosition pos = CalculateOffset(this._P);
                // Both indices are -1 only when the position lies past the summed block sizes; the
                // read then returns 0 as end of stream.
                if (pos.BlockIndex == -1 && pos.Position == -1)
                    return 0;

                // Reads the data :
                byte[] data = ReadBlocks(pos, count);

                // Transform the data :
                Buffer.BlockCopy(data, 0, buffer, offset, data.Length);
                this._P += data.Length;
                return data.Length;
            } // End of lock for space manager and following statements.
        } // End of Read().

        public override long Seek(long offset, SeekOrigin origin)
        {
            // If not opened :
            if (_ID)
                throw new IOException("File not open.");
            if (CanSeek == false)
                throw new IOException("Seek not support.");

            // Check arguments :
            switch (origin)
            {
                case SeekOrigin.Begin:
                    // Seeking is limited to the range 0..Length; there is no seeking past the end
                    // to create a gap.
                    if (offset < 0 || offset > _SI.Length)
                        throw new ArgumentOutOfRangeException("offset.");
                    _P = offset;
                    break;

                case SeekOrigin.Current:
                    if (_P + offset < 0 || _P + offset > _SI.Length)
                        throw new ArgumentOutOfRangeException("offset.");
                    _P += offset;
                    break;

                case SeekOrigin.End:
                    if (offset < -_SI.Length || offset > 0)
                        throw new ArgumentOutOfRangeException("offset.");
                    // An offset counted from the end is turned into an absolute one and checked
                    // again by the Begin case, e.g. Length 100 and offset -30 gives position 70.
                    return Seek(_SI.Length + offset, SeekOrigin.Begin);

                default:
                    throw new ArgumentException("Unknow seek origin.");
            } // End of 'switch' statement.

            return _P;
        } // End of Seek().

        public override void SetLength(long value)
        {
            // A negative length is rejected before the disposed check, so it throws even on a
            // closed stream.
            if (value < 0)
                throw new ArgumentOutOfRangeException("text.");

            // If not opened :
            if (_ID)
                throw new IOException("File not open.");
            if (CanSeek == false)
                throw new IOException("Seek not support.");
            if (CanWrite == false)
                throw new IOException("Write not support.");

            // Lock the space manager and following statement :
            lock (_SM)
            {
                // Compare the length :
                if (_SI.Length < value)
                {
                    // Expand to the specified length :
                    long tLeftLength = value - _SI.Length;
                    // Growing appends zeros at the current end through Write, then restores the
                    // caller's position. For example, growing by 70000 bytes writes 32768, 32768
                    // and 4464 bytes.
                    long tPosition = this._P;
                    this._P = _SI.Length;
                    while (tLeftLength > 0)
                    {
                        if (tLeftLength < _SB.Length)
                            Write(_SB, 0, (int) tLeftLength);
                        else
                            Write(_SB, 0, _SB.Length);

                        tLeftLength -= _SB.Length;
                    } // End of 'while' loop.

                    this._P = tPosition;
                    _SI.Modified = true;
                }
                else if (value < _SI.Length)
                {
                    // Shrink to the specified length.
                    if (this._P > value)
                        this._P = value;

                    // Find the space block holding the new end :
                    ISpaceBlock spaceBlock = null;
                    // The walk subtracts each block's used size until it reaches the block that
                    // holds the new end, then cuts that block's data to the remaining byte count.
                    // For example, sizes 100 and 100 with a new length of 150 keep 50 bytes of the
                    // second block.
                    long tLeftLength = value;
                    int tSpaceIndex = 0;
                    while (tSpaceIndex < this._SL.Count)
                    {
                        spaceBlock = this._SL[tSpaceIndex];
                        if (spaceBlock.Header.Size >= tLeftLength)
                        {
                            // Cut the space block data :
                            byte[] tData = spaceBlock.GetData(0, (int) tLeftLength);
                            // This path leaves through return once the length is set; the later
                            // blocks stay in the block list, emptied, so nothing is read past the
                            // new end.
                            spaceBlock.SetData(tData);
                            for (int tLater = tSpaceIndex + 1; tLater < this._SL.Count; tLater++)
                                this._SL[tLater].SetData(new byte[0]);
                            _SI.Length = value;
                            _SI.Modified = true;
                            return;
                        } // End of 'if' statement.

                        tLeftLength -= spaceBlock.Header.Size;
                        tSpaceIndex++;
                    } // End of 'while' loop.

                    _SI.Modified = true;
                } // End of 'if' statement.
            } // End of lock for space manager and following statement.

            return;
        } // End of SetLength().

        public override void Write(byte[] buffer, int offset, int count)
        {
            // If not opened :
            if (_ID)
                throw new IOException("File not open.");

            // Check arguments :
            if (buffer == null)
                throw new ArgumentNullException("buffer.");
            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset.");
            if (count < 0)
                throw new ArgumentOutOfRangeException("count.");
            if (buffer.Length - offset < count)
                throw new ArgumentException("invalid arguments.");

            if (CanWrite == false)
                throw new IOException("Write not support.");

            // Lock the space manager and following statements :
            lock (_SM)
            {
                // Calculate the position :
                LogicStreamBlockPosition pos = CalculateOffset(this._P);

                // Write the data :
                byte[] tData = new byte[count];
                // The caller's bytes are copied first, so WriteBlocks always works on an array
                // starting at index 0.
                Buffer.BlockCopy(buffer, offset, tData, 0, count);
                WriteBlocks(tData, pos);
                this._P += count;

                // SetLength to the end of stream :
                if (this._P > this._SI.Length)
                    _SI.Length = this._P;
            } // End of lock for space manager and following statements.

            // Set modified :
            this._SI.Modified = true;

            return;
        } // End of Write().

        /// <summary>
        ///   Calculate the position by a specified global position of this stream.
        /// </summary>
        /// <param name="position"> The global position in this stream. </param>
        /// <returns> The block index and the offset inside the block, or -1 for both when not found. </returns>
        private LogicStreamBlockPosition CalculateOffset(long position)
        {
            // Find the space block and offset :
            int startBlockIndex = BinarySearchHelper.GetItemIndex(_SI.BlockOffset, position);

            int temPosition;
            long globalPosition;

            if (startBlockIndex > 0)
            {
                globalPosition = this._SI.BlockOffset[startBlockIndex - 1];
            }
            else
            {
                globalPosition = 0;
            } // End of 'if' statement.

            temPosition = startBlockIndex;

            while (temPosition < this._SL.Count)
            {
                globalPosition += this._SL[temPosition].Header.Size;

                // The >= test means a position exactly at the end of a block maps to that block
                // with Position equal to its size. An append then goes into that block's spare
                // capacity before any new block is used.
                if (globalPosition >= position)
                {
                    return new LogicStreamBlockPosition
                        {
                            BlockIndex = temPosition,
                            Position = (int) (position - (globalPosition - this._SL[temPosition].Header.Size))
                        };
                } // End of 'if' statement.

                temPosition++;
            } // End of 'while' loop.

            return new LogicStreamBlockPosition
                {
                    BlockIndex = -1,
                    Position = -1
                };
        } // End of CalculateOffset().

        /// <summary>
        ///   Reads the bytes from specified space block position.
        /// </summary>
        /// <param name="position"> The position. </param>
        /// <param name="length"> The length. </param>
        /// <returns> The bytes read. </returns>
        private byte[] ReadBlocks(LogicStreamBlockPosition position, int length)
        {
            byte[] tResult;
            ISpaceBlock tBlock = null;

            int tBlockIndex = position.BlockIndex;
            int tOffset = position.Position;
            int tLeft = length;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                while (true)
                {
                    // The remaining count is recomputed from what has been gathered so far,
                    // because a block may return fewer bytes than asked.
                    if ((tLeft = length - (int) memoryStream.Length) <= 0)
                        break;

                    if (tBlockIndex >= this._SL.Count)
                        break;

                    tBlock = this._SL[tBlockIndex++];
                    byte[] tData = tBlock.GetData(tOffset, tLeft);
                    memoryStream.Write(tData, 0, tData.Length);
                    // Only the first block is read from a mid-block offset; every later block is
                    // read from its start.
                    tOffset = 0;
                } // End of 'while' loop.

                tResult = memoryStream.ToArray();
            } // End of 'using' statement.

            return tResult;
        } // End of ReadBlocks().

        private void WriteBlocks(byte[] data, LogicStreamBlockPosition position)
        {
            // An empty write allocates nothing.
            if (data.Length == 0)
                return;

            // Take space and write to the space blocks :
            int tX = 0;
            ISpaceBlock tBlock = null;
            int tBlockIndex = position.BlockIndex;
            int tOffset = position.Position;
            int tLength;
            while (tX < data.Length)
            {
                if (tBlockIndex >= this._SL.Count)
                {
                    // Calculate the size of the new space block :
                    long length = this._SI.Length * 2;
                    if (length > _FC)
                        length = _FC;
                    if (length < data.Length - tX)
                        length = data.Length - tX;

                    // Lock the space manager :
                    lock (_SM)
                    {
                        // Allocate the space :
                        ISpaceBlock block;
                        block = this._SM.Allocate((int) length);

                        // Add the records :
                        this._SL.Add(block);
                        // The block position, the total capacity and the running offset are
                        // recorded together so BlockOffset stays aligned with the block list for
                        // later position lookups.
                        this._SI.Add(block.Position);
                        this._SI.Capacity += block.Header.Capacity;
                        this._SI.BlockOffset.Add(this._SI.Capacity);
                    } // End of lock for space manager.

                    // The loop runs again with the same index, which now points at the new block,
                    // so the remaining bytes go there.
                    continue;
                } // End of 'if' statement.

                // Take space from the current space block :
                tBlock = this._SL[tBlockIndex++];
                // Writes fill a block up to its capacity, not its current size, so data can extend
                // a block in place.
                tLength = tBlock.Header.Capacity - tOffset;
                if (tLength > data.Length - tX)
                    tLength = data.Length - tX;

                // Write to the space block :
                byte[] tData = new byte[tLength];
                Buffer.BlockCopy(data, tX, tData, 0, tLength);
                tBlock.SetData(tData, tOffset);
                // Only the first block written starts at a mid-block offset; each following block
                // is written from its start.
                tOffset = 0;
                tX += tLength;
            } // End of 'while' loop.
        } // End of WriteBlocks().

        public override void Close()
        {
            // If is disposed :
            if (this._ID)
                return;

            // Flush is only attempted when the stream can both seek and write; after that the
            // stream is marked disposed, and further Close calls return at once.
            if (CanSeek && CanWrite)
                Flush();

            // Record the flags :
            this._ID = true;
            return;
        } // End of Close().

        #endregion
    } // End of class LogicStream.
} // End of namespace Syrenor.IO
