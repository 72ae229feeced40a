/*
 * Wraps a stream and keeps its last 8 bytes as a tag holding the logical length, so callers see
 * only the data before it while the physical stream may carry spare room. The constructor reads
 * the tag, or writes a tag of 0 when the stream is too short to hold one. Read, Seek and Write
 * then keep positions within the logical length, SetLength grows the physical stream, and the tag
 * is rewritten only on Flush or Close.
 */
using System;
using System.IO;

namespace Syrenor.SpaceManagement
{
    /// <summary>
    /// SimpleSpaceManagementのファイル操作をするための変種.
    /// 8バイトのタグとしてストリームの終わりを書き出す.
    /// </summary>
    class SimpleTagStream : Stream
    {
        Stream _stream = null;

        /// <summary>
        /// Physical length, including spare room and the tag.
        /// </summary>
        public long CapableLength { get { return _stream.Length; } }

        public SimpleTagStream(Stream stream)
        {
            _stream = stream;
            // A stream under 8 bytes is treated as untagged: it is lengthened by 8 and a tag of 0
            // is written into its last 8 bytes.
            if (! IsTagged())
            {
                _Length = 0;
                WriteEndTag(0, true);
            }
            else
                _Length = ReadEndTag();
        }

        /// <summary>
        /// Writes x into the last 8 physical bytes and restores the caller's position; with
        /// setLength the stream first grows by 8 so existing bytes are not overwritten.
        /// </summary>
        void WriteEndTag(long x, bool setLength = false)
        {
            var currentPosition = _stream.Position;
            var bytes = BitConverter.GetBytes(x);

            if (setLength)
                _stream.SetLength(_stream.Length + bytes.Length);
            _stream.Seek(-bytes.Length, SeekOrigin.End);
            _stream.Write(bytes, 0, bytes.Length);
            _stream.Flush();
            _stream.Seek(currentPosition - _stream.Position, SeekOrigin.Current);
        }

        long ReadEndTag()
        {
            if (_stream.Length == 0)
                return -1;
            long currentPosition = _stream.Position;
            var bytes = new byte[8];
            _stream.Seek(-8, SeekOrigin.End);
            _stream.Read(bytes, 0, bytes.Length);
            _stream.Seek(currentPosition - _stream.Position, SeekOrigin.Current);
            return BitConverter.ToInt64(bytes, 0);
        }

        bool IsTagged()
        {
            return _stream.Length >= 8;
        }

        #region Implementing Stream
        public override bool CanRead { get { return _stream.CanRead; } }

        public override bool CanSeek { get { return _stream.CanSeek; } }

        public override bool CanWrite { get { return _stream.CanWrite; } }

        public override void Flush()
        {
            WriteEndTag(_Length);
            _stream.Flush();
        }

        public override void Close()
        {
            Flush();
            _stream.Close();
        }

        // 8バイトのタグ以外を提示する.
        long _Length = 0;
        public override long Length { get { return _Length; } }

        public override long Position
        {
            get { return _stream.Position; }
            set { _stream.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Count is clipped at the logical end: with length 100 and position 96, a request for
            // 10 reads 4, and at or past the end it reads 0.
            if (_stream.Position + count > _Length)
                count = (int)Math.Max(0L, _Length - _stream.Position);

            return _stream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // End is measured from the logical length, not from the tag, and must land neither
            // past it nor before 0.
            if (origin == SeekOrigin.End)
            {
                if (offset > 0)
                    throw new IOException();
                if (_Length + offset < 0)
                    throw new IOException();
                return _stream.Seek(_Length + offset, SeekOrigin.Begin);
            }
            else if (origin == SeekOrigin.Current)
            {
                // Current and Begin may land exactly on the logical end but not beyond it.
                if (_stream.Position + offset > _Length)
                    throw new IOException();
            }
            else if (origin == SeekOrigin.Begin)
            {
                if (offset > _Length)
                    throw new IOException();
            }
            return _stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            bool done = false;
            while (! done)
            {
                _Length = value;
                // Doubles plus one until the tag fits after the data: with 8 physical bytes and
                // value 20, the stream grows to 17 and then 35. The physical stream never shrinks
                // here; a smaller value only lowers the logical length.
                if (_stream.Length < _Length + 8)
                    _stream.SetLength(_stream.Length * 2 + 1); // longer than _Length.
                else
                    done = true;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Writing past the logical end extends it first, so the physical stream has room
            // before the bytes go out.
            if (_stream.Position + count > _Length)
                SetLength(_stream.Position + count);
            _stream.Write(buffer, offset, count);
        }
        #endregion
    }
}
