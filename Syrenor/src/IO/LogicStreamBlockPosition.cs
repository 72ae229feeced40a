namespace Syrenor.IO
{
    /// <summary>
    /// A place in a logic stream: the index of its block and the offset inside that block; -1 and
    /// -1 when the place lies past the stream.
    /// </summary>
    internal struct LogicStreamBlockPosition
    {
        public int BlockIndex { get; set; }

        public int Position { get; set; }
    }
}
