using System;

namespace Syrenor.Analysis
{
    /// <summary>
    /// A stream of tokens read with Next and Current; streams are chained, each reading the one it
    /// wraps.
    /// </summary>
    internal interface ITokenStream : IDisposable
    {
        /// <summary>
        /// Moves to the next token; false when the stream is exhausted.
        /// </summary>
        bool Next();

        Token Current { get; }

        void Close();
    }
}
