/*
 * Manages blocks of space inside one stream. Allocate hands out a block, GetBlock finds one by its
 * position, and Release frees one, given either the block itself or its position.
 */
using System.Collections.Generic;
using System.IO;

namespace Syrenor.SpaceManagement
{
    /// <summary>
    /// Hands out, finds and frees blocks of space inside one stream.
    /// </summary>
    interface ISpaceManager : IEnumerable<ISpaceBlock>
    {
        bool CanRead { get; }

        bool CanSeek { get; }

        bool CanWrite { get; }

        long StreamLength { get; }

        ISpaceBlock Allocate(int size);

        ISpaceBlock GetBlock(long position);

        void Release(ISpaceBlock block);

        void Release(long position);

        void Flush();

        void Clear();

        void Close();

        ISpaceManager Clone();

        ISpaceManager Clone(string filename);

        ISpaceManager Clone(Stream newStream);
    }
}
