/*
 * Keeps cached values in a dictionary, each wrapped with its creation time, last access time and
 * access count. Add replaces any existing entry, and Get updates that entry's statistics and the
 * hit counters. A background thread started by the constructor wakes every 30 seconds, sorts the
 * keys by access count, then last access, then creation time, and drops entries from the front
 * until no more than MaxSize remain. All code that changes the buffer locks on the cache object
 * itself, which the sweep thread and subclasses share.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Syrenor.Search.Caches
{
    /// <summary>
    /// 最近最久未用（LRU）  
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    internal class LRUCacher<TKey, TValue> : ICacher<TKey, TValue>
    {
        /// <summary>
        /// Per-entry statistics used by the eviction order; setters are internal, so only code in
        /// this assembly changes them.
        /// </summary>
        public class CacheItem
        {
            #region Members

            private DateTime m_CreateTime;
            private DateTime m_LastAccessTime;
            private int m_AccessTimes;
            private TValue m_Value;
            
            #endregion

            #region Properties

            public DateTime CreateTime
            {
                get { return m_CreateTime; }
                internal set { m_CreateTime = value; }
            }

            public DateTime LastAccessTime
            {
                get { return m_LastAccessTime; }
                internal set { m_LastAccessTime = value; }
            }

            public int AccessTimes
            {
                get { return m_AccessTimes; }
                internal set { m_AccessTimes = value; }
            }

            public TValue Value
            {
                get { return m_Value; }
                internal set { m_Value = value; }
            }

            #endregion

            #region Constructed

            public CacheItem()
            {
                // One timestamp serves for both times, so a fresh item has never been read, starts
                // with zero accesses and sorts ahead of any entry that has been read.
                this.CreateTime = DateTime.Now;
                this.LastAccessTime = this.CreateTime;
                this.AccessTimes = 0;
            }

            #endregion
        }

        private const int DEFAULT_MAX_SIZE = 1000;

        /// <summary>
        /// Shared with the sweep thread and subclasses; every change to it happens inside
        /// lock(this).
        /// </summary>
        protected IDictionary<TKey, CacheItem> buffer;
        protected Thread m_Thread;
        /// <summary>
        /// Every Get counts as a request, but only a Get that finds its key counts as a hit; Clear
        /// resets both.
        /// </summary>
        int m_RequestCount;
        int m_HitCount;
        int m_MaxSize;
        #region Property
        public int Count
        {
            get { return this.buffer.Count; }
        }
        public List<TKey> Keys 
        {
            get 
            {
                // Returns a copy, taken under the lock, so callers can iterate while the sweep
                // threads change the buffer.
                lock (this)
                {
                    return new List<TKey>(buffer.Keys);
                }
            }
        }

        /// <summary>
        /// MaxSize is enforced only by the sweep, so the buffer can exceed it for up to 30 seconds
        /// after Add calls or after the value is lowered.
        /// </summary>
        public int MaxSize
        {
            get
            {
                return m_MaxSize;
            }
            set
            {
                m_MaxSize = value;
            }
        }
        public double HitRate
        {
            get
            {
                // Returns 0 when nothing has been requested, avoiding a division by zero; 6 hits
                // in 8 requests gives 0.75.
                if (m_RequestCount == 0) { return 0.0; }
                else { return (double)m_HitCount / (double)m_RequestCount; }
            }
        }   
        #endregion
        #region Constructed
        /// <summary>
        /// Construct a cache with default size 1000
        /// </summary>
        public LRUCacher():this(DEFAULT_MAX_SIZE)
        {
        }
        /// <summary>
        /// Construct a cache with the given maximum size
        /// </summary>
        public LRUCacher(int maxSize)
        {
            this.MaxSize = maxSize;
            buffer = new Dictionary<TKey, CacheItem>();
            this.m_Thread = new Thread(Proc);
            // A background thread does not keep the process alive after the foreground threads
            // end.
            this.m_Thread.IsBackground = true;
            this.m_Thread.Start();
        }
        #endregion
        public virtual void Add(TKey key, TValue value)
        {
            lock (this)
            {
                // Removing first lets a duplicate key replace its entry instead of throwing, and
                // the new CacheItem restarts its access count and times.
                if (buffer.ContainsKey(key)) { buffer.Remove(key); }
                CacheItem item;
                item = new CacheItem();
                item.Value = value;
                buffer.Add(key, item);
            }
        }
        /// <summary>
        /// get the specified item from the list
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual TValue Get(TKey key)
        {
            lock (this)
            {
                m_RequestCount++;
                // A miss returns default(TValue), which a caller cannot tell from a stored default
                // value; a miss counts toward requests but not hits.
                if (!buffer.ContainsKey(key)) { return default(TValue); }
                CacheItem item;
                item = buffer[key];
                item.LastAccessTime = DateTime.Now;
                item.AccessTimes += 1;
                this.m_HitCount++;
                return item.Value;
            }
        }
        public virtual void Clear()
        {
            lock (this)
            {
                this.buffer.Clear();
                this.m_RequestCount = 0;
                this.m_HitCount = 0;
            }
        }
        /// <summary>
        /// 按访问次数、最后访问时间和创建时间清理超出容量的项目
        /// </summary>
        protected virtual void Proc()
        {
            Comparison<TKey> cmp = null;
            while (true)
            {
                List<TKey> list;
                lock (this)
                {
                    list = new List<TKey>(buffer.Keys);
                    if (cmp == null)
                    {
                        // The comparison delegate is built on the first pass and reused on every
                        // later sweep.
                        cmp = new Comparison<TKey>(this.Compare);
                    }
                    // Ascending order puts the least-read entry first. Example with MaxSize 2: A
                    // read 5 times, B once, C once but later than B, sorts as B, C, A, and only B
                    // is removed.
                    list.Sort(cmp);
                    while (list.Count > MaxSize)
                    {
                        buffer.Remove(list[0]);
                        list.RemoveAt(0);
                    }
                }
                // Sleeping outside the lock leaves Add and Get free to run between sweeps.
                Thread.Sleep(30 * 1000);
            }
        }

        public virtual void Dispose()
        {
            this.m_Thread.Abort();
            // Join waits until the sweep thread has ended, so it can no longer touch the buffer
            // when it is cleared.
            this.m_Thread.Join();
            lock (this)
            {
                buffer.Clear();
            }
        }

        #region Private Function

        private int Compare(TKey x, TKey y)
        {
            CacheItem item0, item1;
            // Only called from Proc inside the lock with keys just copied from the buffer, so both
            // lookups find their entries.
            item0 = this.buffer[x];
            item1 = this.buffer[y];
            int n = item0.AccessTimes.CompareTo(item1.AccessTimes);
            if (n != 0) { return n; }
            n = item0.LastAccessTime.CompareTo(item1.LastAccessTime);
            if (n != 0) { return n; }
            return item0.CreateTime.CompareTo(item1.CreateTime);
        }

        #endregion

    }
}
