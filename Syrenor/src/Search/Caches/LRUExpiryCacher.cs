/*
 * Adds time-based expiry to the size-bounded cache: an entry whose last access is more than Expiry
 * ago, 30 seconds by default, is dropped. A second background thread sweeps for such entries, and
 * Add and Get also drop an expired entry for their key before calling the base method. Both
 * threads and these overrides lock on the same object as the base class, and the lock is
 * reentrant, so the base methods can lock it again.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Syrenor.Search.Caches
{
    internal class LRUExpiryCacher<TKey, TValue> : LRUCacher<TKey, TValue>
    {
        #region Member
        private TimeSpan m_Expiry;
        private Thread m_ExpiryThread;
        #endregion
        #region Property
        public TimeSpan Expiry
        {
            get { return m_Expiry; }
            set { m_Expiry = value; }
        }
        #endregion
        #region Constructed
        public LRUExpiryCacher(int maxSize):base(maxSize)
        {
            // Expiry also sets how long ExpiryProc sleeps, and it is read on every pass, so a
            // change applies from the next cycle.
            Expiry = TimeSpan.FromSeconds(30);
            this.m_ExpiryThread = new Thread(ExpiryProc);
            this.m_ExpiryThread.IsBackground = true;
            this.m_ExpiryThread.Start();
        }
        public LRUExpiryCacher() : this(1000)
        {
        }
        #endregion

        public override void Add(TKey key, TValue value)
        {
            lock (this)
            {
                this.ClearExpiry(key);
                base.Add(key, value);
            }
        }
        public override TValue Get(TKey key)
        {
            lock (this)
            {
                // Dropping a stale entry first makes base.Get report a miss instead of returning
                // the value and refreshing its access time.
                this.ClearExpiry(key);
                return base.Get(key);
            }
        }
        /// <summary>
        /// 按最后使用时间过期
        /// </summary>
        protected virtual void ExpiryProc()
        {
            while (true)
            {
                lock (this)
                {
                    // Keys are gathered first and removed afterwards, because changing a
                    // Dictionary while enumerating it throws InvalidOperationException.
                    List<TKey> expiryKeys = new List<TKey>();
                    foreach (KeyValuePair<TKey, CacheItem> pair in buffer)
                    {
                        // With Expiry 30 seconds, an entry last read 40 seconds ago has last
                        // access plus 30 seconds in the past, so it is removed.
                        if (pair.Value.LastAccessTime + Expiry < DateTime.Now) { expiryKeys.Add(pair.Key); }
                    }
                    foreach (TKey key in expiryKeys) { buffer.Remove(key); }
                }
                // The sweep runs once per Expiry, so an untouched entry can survive up to about
                // twice Expiry before this thread removes it.
                Thread.Sleep((int)this.Expiry.TotalMilliseconds);
            }
        }
        public override void Dispose()
        {
            // The base Dispose stops the size sweep and clears the buffer before the expiry thread
            // is stopped.
            base.Dispose();
            this.m_ExpiryThread.Abort();
            this.m_ExpiryThread.Join();
        }
        #region Private
        private void ClearExpiry(TKey key)
        {
            if (!this.buffer.ContainsKey(key)) { return; }
            CacheItem ci = this.buffer[key];
            // Called only under the lock; an entry exactly Expiry old is kept, the same limit
            // ExpiryProc uses.
            if (DateTime.Now - ci.LastAccessTime <= this.Expiry) { return; }
            this.buffer.Remove(key);
        }
        #endregion
    }
}
