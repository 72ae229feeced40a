using System.Collections.Generic;
using System;

namespace Syrenor.IO
{
    /// <summary>
    /// Holds the file table of the block-based storage: each filename maps to the block list and
    /// sizes of that file.
    /// </summary>
    [Serializable]
    class LogicDirectoryInfo : IDictionary<string, LogicStreamInfo>
    {
        IDictionary<string, LogicStreamInfo> _dict;
        bool _modified;

        /// <summary>
        /// Gets the version of this format
        /// </summary>
        public string Version { get { return "2"; } }

        /// <summary>
        /// Determine if this object has been changed and needs to write to disk (and thus flush to disk).
        /// Set to true to force flush to disk
        /// </summary>
        public bool Modified
        {
            // The table is dirty if its own set of names changed or if any single file's block
            // list changed, so a change to one file alone still forces a write.
            get
            {
                if (_modified) return true;
                foreach (var v in Values)
                {
                    if (v.Modified) return true;
                }
                return false;
            }
            // Setting false after a write clears every entry, and setting true forces every entry
            // to be rewritten as well. Entries added later are not affected.
            set
            {
                _modified = value;
                foreach (var v in Values)
                {
                    v.Modified = value;
                }
            }
        }

        /// <summary>
        /// Creates a new LogicDirectoryInfo object
        /// </summary>
        public LogicDirectoryInfo()
        {
            _dict = new Dictionary<string, LogicStreamInfo>();
        }

        /// <summary>
        /// Add a key value pair to the end of this dictionary
        /// </summary>
        /// <param name="key">The filename</param>
        /// <param name="value">The StreamInfo</param>
        public void Add(string key, LogicStreamInfo value)
        {
            // Throws on a duplicate filename; when it throws, the flag stays unchanged.
            _dict.Add(key, value);
            _modified = true;
        }

        /// <summary>
        /// Check if the filename exists in this dictionary
        /// </summary>
        /// <param name="key">The filename</param>
        public bool ContainsKey(string key)
        {
            return _dict.ContainsKey(key);
        }

        /// <summary>
        /// Gets all filenames in this dictionary
        /// </summary>
        public ICollection<string> Keys
        {
            get { return _dict.Keys; }
        }

        /// <summary>
        /// Remove a key value pair from this dictionary
        /// </summary>
        /// <param name="key">The filename to remove</param>
        public bool Remove(string key)
        {
            // The flag is set even when the key was absent and nothing was removed.
            var b = _dict.Remove(key);
            _modified = true;
            return b;
        }

        /// <summary>
        /// Gets the StreamInfo for the filename
        /// </summary>
        /// <param name="key">The filename</param>
        /// <param name="value">The StreamInfo</param>
        public bool TryGetValue(string key, out LogicStreamInfo value)
        {
            return _dict.TryGetValue(key, out value);
        }

        /// <summary>
        /// Gets all the StreamInfo in this dictionary
        /// </summary>
        public ICollection<LogicStreamInfo> Values
        {
            get { return _dict.Values; }
        }

        /// <summary>
        /// Gets the StreamInfo for the filename
        /// </summary>
        /// <param name="key">The filename</param>
        public LogicStreamInfo this[string key]
        {
            get
            {
                return _dict[key];
            }
            set
            {
                // Changes made through the returned LogicStreamInfo are tracked by that object's
                // own flag, not by this setter.
                _dict[key] = value;
                _modified = true;
            }
        }

        /// <summary>
        /// Add a key value pair to the end of this dictionary
        /// </summary>
        /// <param name="item">The key value pair</param>
        public void Add(KeyValuePair<string, LogicStreamInfo> item)
        {
            _dict.Add(item);
            _modified = true;
        }

        /// <summary>
        /// Clear this dictionary
        /// </summary>
        public void Clear()
        {
            _dict.Clear();
            // Clearing an empty table still marks it changed.
            _modified = true;
        }

        /// <summary>
        /// Check if this dictionary contains the key value pair
        /// </summary>
        /// <param name="item">The key value pair</param>
        public bool Contains(KeyValuePair<string, LogicStreamInfo> item)
        {
            return _dict.Contains(item);
        }

        /// <summary>
        /// Copy entire dictionary to array
        /// </summary>
        /// <param name="array">Target of the copy</param>
        /// <param name="arrayIndex">The start index of the target</param>
        public void CopyTo(KeyValuePair<string, LogicStreamInfo>[] array, int arrayIndex)
        {
            _dict.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of filenames in this dictionary
        /// </summary>
        public int Count
        {
            get { return _dict.Count; }
        }

        /// <summary>
        /// Gets if this object is read-only, always false
        /// </summary>
        public bool IsReadOnly
        {
            // This passes on the inner Dictionary, which reports false.
            get { return _dict.IsReadOnly; }
        }

        /// <summary>
        /// Remove a key value pair from this dictionary
        /// </summary>
        /// <param name="item">The key value pair to remove</param>
        public bool Remove(KeyValuePair<string, LogicStreamInfo> item)
        {
            var b = _dict.Remove(item);
            // As with Remove by key, the table is marked changed even when no pair matched.
            _modified = true;
            return b;
        }

        /// <summary>
        /// Gets the enumerator of this dictionary
        /// </summary>
        public IEnumerator<KeyValuePair<string, LogicStreamInfo>> GetEnumerator()
        {
            return _dict.GetEnumerator();
        }

        /// <summary>
        /// Gets the enumerator of this dictionary
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _dict.GetEnumerator();
        }

    }
}
