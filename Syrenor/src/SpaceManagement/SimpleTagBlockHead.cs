/*
 * Reads and writes the fixed 21-byte head of a block at a given offset in a shared stream,
 * guarding the head's fields with a checksum. The checksum covers the head's offset followed by
 * its first 13 bytes, so each setter rewrites it after changing a field, and the constructor
 * refuses a head whose stored checksum does not match. Each stream access locks the stream and
 * first seeks to the head's own offset, since the stream's position is shared.
 */
using System;
using System.IO;
using Syrenor.Helpers;

namespace Syrenor.SpaceManagement
{
    class SimpleTagBlockHead : ISpaceBlockHead
    {
        /// <summary>
        /// Layout: used flag at 0, 8-byte BlockSize at 1, 4-byte Size at 9, and an 8-byte checksum
        /// at 13 ending at 21.
        /// </summary>
        internal const int HeadSize = 21;
        private Stream Stream;
        private long Position;

        public SimpleTagBlockHead(Stream stream, long pos)
        {
            Stream = stream;
            Position = pos;
            // The check runs at construction, so a head object exists only where the stored
            // checksum matches.
            if (!_checkCrc(pos))
                throw new ArithmeticException("Block head crc check failed.");
        }

        private void _updateCrc(long position)
        {
            // read complete head info.
            byte[] head = new byte[HeadSize];
            lock (Stream)
            {
                // Seeking by Position minus the current position, from Current, lands on the
                // absolute offset Position.
                Stream.Seek(Position - Stream.Position, SeekOrigin.Current);
                Stream.Read(head, 0, head.Length);
            }

            // calculate crc.
            byte[] crcSeed = new byte[head.Length + 8];
            
            // create bytes for position.
            BitConverter.GetBytes(position).CopyTo(crcSeed, 0);
            
            // append
            head.CopyTo(crcSeed, 8);
            
            // calculate crc for without crc bytes
            byte[] crcb = CrcHelper.Crc32Bytes(crcSeed, 0, HeadSize);

            // The seed was 8 offset bytes plus head bytes 0 to 12, so the checksum never covers
            // its own bytes at 13 and after.
            crcb.CopyTo(head, 13);

            // update buffer in stream.
            lock (Stream)
            {
                Stream.Seek(Position - Stream.Position, SeekOrigin.Current);
                Stream.Write(head, 0, head.Length);
            }
        }

        private bool _checkCrc(long position)
        {
            byte[] head = new byte[HeadSize];
            lock (Stream)
            {
                Stream.Seek(Position - Stream.Position, SeekOrigin.Current);
                Stream.Read(head, 0, head.Length);
            }

            byte[] crcSeed = new byte[head.Length + 8];

            // Mixing in the offset makes an intact head that is copied to another offset fail the
            // check.
            BitConverter.GetBytes(position).CopyTo(crcSeed, 0);

            head.CopyTo(crcSeed, 8);

            // calculate crc of head using position and head bytes
            long cmp = CrcHelper.Crc32(crcSeed, 0, HeadSize);
            // Seed offset 21 is head offset 13, so these are the 8 stored checksum bytes, read as
            // a long.
            long crc = BitConverter.ToInt64(crcSeed, HeadSize);

            return (cmp == crc);


        }
        #region ISpaceBlockHead Members

        public bool Used
        {
            get
            {
                lock (Stream)
                {
                    byte[] flag = new byte[1];
                    Stream.Seek(Position - Stream.Position, SeekOrigin.Current);
                    Stream.Read(flag, 0, flag.Length);
                    // Only a byte of 1 counts as used; any other value reads as free.
                    return (flag[0] == 1);
                }
            }
            set
            {
                lock (Stream)
                {
                    Stream.Seek(Position - Stream.Position, SeekOrigin.Current);
                    Stream.WriteByte(value ? (byte)1 : (byte)0);
                    // Every write to the head must refresh the checksum, or the next read of this
                    // block will throw; under the same lock, so no other change to the head falls
                    // between the write and the checksum.
                    _updateCrc(Position);
                }
            }
        }

        public long BlockSize
        {
            get 
            {
                byte[] block = new byte[8];
                lock (Stream)
                {
                    Stream.Seek(Position + 1L - Stream.Position, SeekOrigin.Current);
                    Stream.Read(block, 0, block.Length);
                }
                return BitConverter.ToInt64(block,0);
            }
        }

        public int Capacity
        {
            // BlockSize includes the head, so a 128-byte block gives 107 bytes of capacity.
            get { return (int)(BlockSize - HeadSize); }
        }

        public int Size
        {
            get 
            {
                byte[] bytes = new byte[4];
                lock (Stream)
                {
                    Stream.Seek(Position + 9L - Stream.Position, SeekOrigin.Current);
                    Stream.Read(bytes, 0, bytes.Length);
                }
                return BitConverter.ToInt32(bytes, 0);
            }
            set
            {
                lock (Stream)
                {
                    Stream.Seek(Position + 9L - Stream.Position, SeekOrigin.Current);
                    Stream.Write(BitConverter.GetBytes(value), 0, 4);
                    _updateCrc(Position);
                }
            }
        }

        #endregion
    }
}
