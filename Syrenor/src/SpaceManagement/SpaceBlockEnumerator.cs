/*
 * Walks a space manager's blocks in stream order. The first block sits at offset 0, and each next
 * offset is the current offset plus the current block's BlockSize. Blocks sized 64 and 128 in a
 * 192-byte stream give offsets 0 and 64, and then 192 ends the walk.
 */
using System.Collections.Generic;

namespace Syrenor.SpaceManagement
{
    class SpaceBlockEnumerator : IEnumerator<ISpaceBlock>
    {
        private ISpaceManager _spcMgr;
        private ISpaceBlock _current;
        /// <summary>
        /// Stays -1 until the first MoveNext sets it to 0.
        /// </summary>
        private long _currentPos;
        

        public SpaceBlockEnumerator(ISpaceManager spcMgr)
        {
            _spcMgr = spcMgr;
            _currentPos = -1L;
            _current = null;
        }

        #region IEnumerator<ISpaceBlock> Members

        public ISpaceBlock Current
        {
            // Null before the first MoveNext and after Reset.
            get { return _current; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            
        }

        #endregion

        #region IEnumerator Members

        object System.Collections.IEnumerator.Current
        {
            get { return _current; }
        }

        public bool MoveNext()
        {
            if (_current != null)
                _currentPos += _current.Header.BlockSize;
            else
                _currentPos = 0L;

            // Checked after advancing, so no block is asked for at or past the end.
            if (_currentPos >= _spcMgr.StreamLength)
                return false;

            _current = _spcMgr.GetBlock(_currentPos);
            return true;
        }

        /// <summary>
        /// Clears the current block, so MoveNext starts again from position 0.
        /// </summary>
        public void Reset()
        {
            _current = null;
        }

        #endregion
    }
}
