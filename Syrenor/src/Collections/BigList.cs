/*
 * Stores a list's items across numbered subdirectories named "0.sub", "1.sub" and so on, with one
 * BigListCore bucket per subdirectory, and presents them as a single IList. The constructor
 * reopens existing buckets in number order, or creates "0.sub" when there are none. Add fills the
 * last bucket until it holds SubSize items, then flushes and opens the next numbered bucket.
 * Index-based members turn a list index into a bucket and a local index by subtracting bucket
 * counts from the front. Many members lock on the instance, which SyncRoot also returns.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using Syrenor.IO;

namespace Syrenor.Collections
{
    /// <seealso cref="IBigList"/>
    internal class BigList : IBigList
    {
        /// <summary>
        /// Parent directory whose "N.sub" children hold the buckets.
        /// </summary>
        private readonly IDirectory _directory;
        private readonly IFormatter _formatter;
        /// <summary>
        /// Buckets in directory-number order; after construction there is always at least one, and
        /// only the last receives appends.
        /// </summary>
        private readonly List<IBigList> _buckets;
        /// <summary>
        /// Checked only when Add looks at the last bucket, so changing it never splits or merges
        /// existing buckets.
        /// </summary>
        public int SubSize
        {
            get { lock (this) return _subSize; }
            set { lock (this) _subSize = value; }
        }
        private int _subSize = 100000;

        public BigList(IDirectory dir, IFormatter formatter)
        {
            _directory = dir;
            _formatter = formatter;
            _buckets = new List<IBigList>();
            // Stops at the first missing number, so "0.sub", "1.sub" and "3.sub" reopen as two
            // buckets.
            for (int i = 0; _directory.ExistsDirectory($"{i}.sub"); i++) {
                var dir2 = _directory.OpenDirectory($"{i}.sub");
                _buckets.Add(new BigListCore(dir2, _formatter));
            }
            // Creating "0.sub" here gives Add a last bucket even for an empty directory.
            if (_buckets.Count != 0) return;
            var directory = _directory.NewDirectory("0.sub");
            _buckets.Add(new BigListCore(directory, _formatter));
        }

        public BigList(IDirectory dir) : this(dir, new BinaryFormatter()) { }

        public BigList(IDirectory dir, ICollection array)
            : this(dir, array, new BinaryFormatter())
        { }

        public BigList(IDirectory dir, ICollection array, IFormatter formatter)
            : this(dir, formatter)
        {
            // Items go through Add, so a large collection is split across buckets by SubSize.
            foreach (var i in array) Add(i);
        }

        #region IBigList members

        public object Get(int index, IFormatter formatter)
        {
            lock (this) {
                int i = 0;
                // Example with bucket counts 3, 5, 2 and index 6: 6 >= 3 gives index 3 in bucket
                // 1, where 3 < 5 stops the walk. The loop never passes the last bucket.
                while (i < _buckets.Count - 1 && index >= _buckets[i].Count) {
                    index -= _buckets[i++].Count;
                }
                // Only true for index < bucket count; an index past the end leaves this false and
                // the method returns null instead of throwing.
                if (index - _buckets[i].Count < 0) {
                    return _buckets[i].Get(index, formatter);
                }
            }
            return null;
        }

        public void Flush()
        {
            foreach (var bucket in _buckets) {
                bucket.Flush();
            }
        }

        public void Close()
        {
            // Pending data is flushed in every bucket before any bucket is closed.
            Flush();
            foreach (var bucket in _buckets) {
                bucket.Close();
            }
        }

        /// <summary>
        /// 配列に変換する。
        /// </summary>
        /// <returns>配列。</returns>
        public object[] ToArray()
        {
            // Count is read once to size the array, and CopyTo then fills it by index.
            var array = new object[Count];
            CopyTo(array, 0);
            return array;
        }

    public void AddRange(ICollection array)
    {
      foreach (var item in array) {
        Add(item);
        }
    }

        /// <summary>
        /// 要素を TOutput 型に変換する。
        /// </summary>
        public List<TOutput> ConvertTo<TOutput>()
        {
            var results = new List<TOutput>(Count);
            // The foreach casts each element to TOutput, so an element of another type throws
            // InvalidCastException.
            foreach (TOutput output in this) {
                results.Add(output);
            }
            return results;
        }

        #endregion

        #region IList members

        public int Add(object value)
        {
            int result;
            lock (this) {
                // Only the last bucket's size decides whether a new bucket is needed.
                if (_buckets[_buckets.Count - 1].Count < _subSize) {
                    // The index in the list is the earlier buckets' items plus the index in the last.
                    result = Count - _buckets[_buckets.Count - 1].Count + _buckets[_buckets.Count - 1].Add(value);
                } else {
                    // Existing buckets are flushed before a new directory is created.
                    Flush();
                    // The current bucket count is the next number, so with two buckets the name is
                    // "2.sub", which the constructor reads back in order.
                    var dir = _directory.NewDirectory($"{_buckets.Count}.sub");
                    _buckets.Add(new BigListCore(dir, _formatter));
                    // The new bucket is empty, so this call takes the first branch.
                    result = Add(value);
                }
            }
            return result;
        }

        public void Clear()
        {
            // Bucket directories remain; the last bucket is then empty, so later Adds go into it.
            foreach (var bucket in _buckets) {
                bucket.Clear();
            }
        }

        public bool Contains(object value)
        {
            // Returns at the first bucket that reports the value.
            foreach (var bucket in _buckets) {
                if (bucket.Contains(value)) return true;
            }
            return false;
        }

        public int IndexOf(object value)
        {
            int result;
            lock (this) {
                int i = 0;
                while (true) {
                    // Count is summed again on every step, so items added meanwhile are included.
                    if (i >= Count) { result = -1; break; }
                    // value may be null. Each step recomputes Count and walks the buckets
                    // again, so the search grows faster than the list.
                    if (Equals(value, this[i])) { result = i; break; }
                    i++;
                }
            }
            return result;
        }

        public void Insert(int index, object value)
        {
            lock (this) {
                int i = 0;
                while (i < _buckets.Count - 1 && index >= _buckets[i].Count) {
                    index -= _buckets[i++].Count;
                }
                // An index equal to Count or beyond inserts nothing. An insert grows the bucket
                // that holds the index, which may take it past SubSize.
                if (index - _buckets[i].Count < 0) {
                    _buckets[i].Insert(index, value);
                }
            }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Remove(object value)
        {
            // Only the first bucket that holds the value removes it, so one occurrence goes.
            foreach (var bucket in _buckets) {
                if (bucket.Contains(value)) {
                    bucket.Remove(value);
                    break;
                }
            }
        }

        public void RemoveAt(int index)
        {
            lock (this) {
                int i = 0;
                while (i < _buckets.Count - 1 && index >= _buckets[i].Count) {
                    index -= _buckets[i++].Count;
                }
                // An out-of-range index is ignored, and buckets are not rebalanced after a
                // removal.
                if (index - _buckets[i].Count < 0) {
                    _buckets[i].RemoveAt(index);
                }
            }
        }

        public object this[int index]
        {
            get
            {
                object result = null;
                lock (this) {
                    int i = 0;
                    while (i < _buckets.Count - 1 && index >= _buckets[i].Count) {
                        index -= _buckets[i++].Count;
                    }
                    // An out-of-range index returns null from the getter, and the setter below
                    // ignores it.
                    if (index - _buckets[i].Count < 0) {
                        result = _buckets[i][index];
                    }
                }
                return result;
            }
            set
            {
                lock (this) {
                    int i = 0;
                    while (i < _buckets.Count - 1 && index >= _buckets[i].Count) {
                        index -= _buckets[i++].Count;
                    }
                    if (index - _buckets[i].Count < 0) {
                        _buckets[i][index] = value;
                    }
                }
            }
        }

        #endregion

        #region ICollection members

        public void CopyTo(Array array, int index)
        {
            lock (this) {
                int i = 0;
                // Writes Count items starting at index, with each read walking the buckets again.
                while (i < Count) {
                    array.SetValue(this[i], index + i);
                    ++i;
                }
            }
        }

        public int Count
        {
            get
            {
                lock (this) {
                    int n = 0, i = 0;
                    // The total is recomputed on every call by summing the bucket counts.
                    while (i < _buckets.Count) {
                        n += _buckets[i++].Count;
                    }
                    return n;
                }
            }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

    /// <summary>
    /// The same object the members lock on, so callers can lock it to group several calls.
    /// </summary>
    public object SyncRoot => this;

    #endregion

        public IEnumerator GetEnumerator()
            => new BigListEnumerator(this);
    }
}
