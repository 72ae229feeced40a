using System.Collections.Generic;
using System;

namespace Syrenor.IO
{
    /// <summary>
    /// The list holds the block numbers of one file in file order: index 0 is the first block of
    /// the file.
    /// </summary>
    [Serializable]
    class LogicStreamInfo : IList<long>
    {
        IList<long> _lst;

        /// <summary>
        /// Only edits to the block list set this flag. Length, Capacity and BlockOffset do not, so
        /// callers that change them must set Modified themselves.
        /// </summary>
        private bool _modified;
        private long _length;
        /// <summary>
        /// Capacity is kept apart from Length; nothing here ties either value to the block count.
        /// </summary>
        private long _capacity;
        /// <summary>
        /// BlockOffset is a second list, separate from the block list, and this class never fills
        /// it.
        /// </summary>
        private List<long> _blockOffset;

        /// <summary>
        /// Gets and sets is a modification has been made (write to disk)
        /// </summary>
        public bool Modified
        {
            get { return _modified; }
            set { _modified = value; }
        }

        /// <summary>
        /// Gets and sets the length of the file
        /// </summary>
        public long Length
        {
            get { return _length; }
            set { _length = value; }
        }

        /// <summary>
        /// Gets and sets the capacity of the file
        /// </summary>
        public long Capacity
        {
            get { return _capacity; }
            set { _capacity = value; }
        }

        /// <summary>
        /// Gets the underlying list of block offsets
        /// </summary>
        public List<long> BlockOffset { get { return _blockOffset; } }

        /// <summary>
        /// Constructs a new logic stream information
        /// </summary>
        public LogicStreamInfo()
        {
            _lst = new List<long>();
            _blockOffset = new List<long>();
        }

        /// <summary>
        /// Find the position of the logic block
        /// </summary>
        /// <param name="item">The logic block</param>
        public int IndexOf(long item)
        {
            return _lst.IndexOf(item);
        }

        /// <summary>
        /// Insert the logic block to a certain position in the file
        /// </summary>
        /// <param name="index">The position in file to insert</param>
        /// <param name="item">The logic block</param>
        public void Insert(int index, long item)
        {
            // Inserting shifts later blocks one place up, so every later position in the file
            // moves.
            _lst.Insert(index, item);
            _modified = true;
        }

        /// <summary>
        /// Removes a logic block from the file at the given logic position
        /// </summary>
        /// <param name="index">The logic position in file</param>
        public void RemoveAt(int index)
        {
            _lst.RemoveAt(index);
            _modified = true;
        }

        /// <summary>
        /// Get or set the logic block at the chosen position
        /// </summary>
        /// <param name="index">The logic position in file</param>
        public long this[int index]
        {
            get
            {
                return _lst[index];
            }
            set
            {
                // Replacing the block at a position marks the file dirty even when the new value
                // equals the old one.
                _lst[index] = value;
                _modified = true;
            }
        }

        /// <summary>
        /// Add a logic block to the end of the file
        /// </summary>
        /// <param name="item">The logic block to add</param>
        public void Add(long item)
        {
            _lst.Add(item);
            _modified = true;
        }

        /// <summary>
        /// Clear all logic block in the file
        /// </summary>
        public void Clear()
        {
            _lst.Clear();
            _modified = true;
        }

        /// <summary>
        /// Check if a logic block is contained in the file
        /// </summary>
        /// <param name="item">The logic block to check</param>
        public bool Contains(long item)
        {
            return _lst.Contains(item);
        }

        /// <summary>
        /// Copy the list of logic block to an array
        /// </summary>
        /// <param name="array">Target of the array copy</param>
        /// <param name="arrayIndex">The start position of the target</param>
        public void CopyTo(long[] array, int arrayIndex)
        {
            _lst.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of logic blocks in this file
        /// </summary>
        public int Count
        {
            get { return _lst.Count; }
        }

        /// <summary>
        /// Gets if this instance is immutable, always returns false
        /// </summary>
        public bool IsReadOnly
        {
            // Passes on the inner List, which reports false.
            get { return _lst.IsReadOnly; }
        }

        /// <summary>
        /// Removes a logic block from the file
        /// </summary>
        /// <param name="item">The logic block to remove</param>
        public bool Remove(long item)
        {
            // Removes only the first matching block number, yet marks the file dirty even when
            // nothing matched.
            var b = _lst.Remove(item);
            _modified = true;
            return b;
        }

        /// <summary>
        /// Gets the enumerator of the logic blocks in this file
        /// </summary>
        public IEnumerator<long> GetEnumerator()
        {
            return _lst.GetEnumerator();
        }

        /// <summary>
        /// Gets the enumerator of the logic blocks in this file
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _lst.GetEnumerator();
        }
    }
}
