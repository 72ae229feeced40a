using System;

namespace Syrenor.Search.Caches
{
    /// <summary>
    /// A cache of search results; Get gives default(TValue) on a miss.
    /// </summary>
    internal interface ICacher<TKey, TValue> : IDisposable
    {
        void Add(TKey key, TValue value);

        TValue Get(TKey key);
    }
}
