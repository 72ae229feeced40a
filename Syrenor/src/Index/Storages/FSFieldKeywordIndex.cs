/*
 * Holds the entry list of one keyword as blocks in the shared extent storage, plus an in-memory
 * buffer of newer entries. The hash storage maps the keyword to an array of block positions, in
 * the order the blocks were written. Add appends to the buffer, and Flush serialises the buffer
 * into a new block, appends that block's position and clears the buffer. Take reads the blocks and
 * then the buffer, and Count tracks stored plus buffered entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syrenor.Collections;
using Syrenor.Helpers;
using Syrenor.Index.Formatters;
using Syrenor.SpaceManagement;
namespace Syrenor.Index.Storages
{
    class FSFieldKeywordIndex : IFieldKeywordIndex
    {
        #region Fields
        /// <summary>
        /// Entries added since the last Flush, which reach the disk only when Flush runs.
        /// </summary>
        private List<IndexDocInfo> _BufferIndex;
        private IBHS _BHSIndex;
        private ISpaceManager _ExtDataStorage;
        private string _Keyword;
        /// <summary>
        /// Starts as the number of stored entries counted at construction and grows by one on each
        /// Add. Flush leaves it unchanged, because entries only move from the buffer to the disk.
        /// </summary>
        private int _Count;
        #endregion

        #region Properties
        /// <summary>
        /// Add flushes once the buffer exceeds this, so flushed blocks normally hold 1001 entries.
        /// </summary>
        private int BufferLimit = 1000;

        private IBHS BHSIndex
        {
            get { return _BHSIndex; }
            set { _BHSIndex = value; }
        }

        private ISpaceManager ExtDataStorage
        {
            get { return _ExtDataStorage; }
            set { _ExtDataStorage = value; }
        }

        private string Keyword
        {
            get { return _Keyword; }
            set { _Keyword = value; }
        }

        private List<IndexDocInfo> BufferIndex
        {
            get { return _BufferIndex; }
            set { _BufferIndex = value; }
        }


        #endregion

        #region Constructors
        public FSFieldKeywordIndex(IBHS bhsIndex, ISpaceManager extDataStorage, string keyword)
        {
            using (new Measure())
            {
                BHSIndex = bhsIndex;
                ExtDataStorage = extDataStorage;
                Keyword = keyword;
                BufferIndex = new List<IndexDocInfo>();
                var dif = new IndexDocInfoFormatter();

                // Counting reads and decodes every stored block for the keyword, so opening a
                // keyword that has many blocks costs a full read.
                if (BHSIndex.ContainsKey(Keyword))
                {
                    long[] positions = BHSIndex[Keyword] as long[];
                    foreach (long p in positions)
                    {
                        byte[] bytes = ExtDataStorage.GetBlock(p).GetData();
                        List<IndexDocInfo> blockDocList = ObjectConverter.BytesToDocList(bytes, dif);
                        Count += blockDocList.Count;
                    }
                }
            }
        }
        #endregion

        #region Methods
        #region IFieldKeywordIndex Members
        public int Count
        {
            private set { _Count = value; }
            get { return _Count; }
        }

        public void Add(IndexDocInfo docInfo)
        {
            using (new Measure())
            {
                // The entry is counted before it is buffered, so Count includes unflushed entries.
                Count++;
                BufferIndex.Add(docInfo);
                // With a limit of 1000, the 1001st buffered entry triggers the flush.
                if (BufferIndex.Count > BufferLimit)
                {
                    Flush();
                }
            }
        }

        /// <summary>
        /// Returns entries in insertion order, disk blocks first and then the buffer. Blocks wholly
        /// before start are skipped and start is lowered by their sizes; reading stops once enough
        /// entries are gathered.
        /// </summary>
        public IList<IndexDocInfo> Take(int start = 0, int length = int.MaxValue)
        {
            IList<IndexDocInfo> result = default(IList<IndexDocInfo>);
            using (new Measure())
            {
                var allDocList = new List<IndexDocInfo>();
                var dif = new IndexDocInfoFormatter();

                if (BHSIndex.ContainsKey(Keyword))
                {
                    long[] positions = BHSIndex[Keyword] as long[];

                    for (int i = 0; i < positions.Length; i++)
                    {
                        long p = positions[i];

                        byte[] bytes = ExtDataStorage.GetBlock(p).GetData();
                        List<IndexDocInfo> blockDocList = ObjectConverter.BytesToDocList(bytes, dif);
                        // A block wholly before start is skipped by its own size, which is 1001
                        // after Add and may be less after Save, and start becomes relative to the
                        // blocks kept.
                        if (start >= blockDocList.Count)
                        {
                            start -= blockDocList.Count;
                            continue;
                        }
                        allDocList.AddRange(blockDocList);
                        // Reading stops once more than start plus length entries are gathered, and
                        // the cast to long keeps start plus int.MaxValue from overflowing. For
                        // example, with 1001-entry blocks, start 1500 and length 100: block one is
                        // skipped so start becomes 499, block two brings 1001 entries, 1001
                        // exceeds 599, and the loop ends.
                        if (allDocList.Count > (long)start + length) break;
                    }
                }

                // Buffered entries follow the stored ones, so the newest entries come last.
                allDocList.AddRange(BufferIndex);

                // start is now relative to the first kept block, so Skip and Take cut out exactly
                // the requested window.
                result = allDocList.Skip(start).Take(length).ToList();
            }
            return result;
        }

        /// <summary>
        /// Only the buffer is checked, so this returns the default value after a flush or before
        /// any Add, even when stored entries exist.
        /// </summary>
        public IndexDocInfo LastBufferedDoc()
        {
            using (new Measure())
                return BufferIndex.LastOrDefault();            
        }

        public void Flush()
        {
            using (new Measure())
            {
                // The whole buffer, even an empty one, is serialised into one newly allocated
                // block sized to the bytes.
                byte[] bytes = ObjectConverter.DocListToBytes(BufferIndex, new IndexDocInfoFormatter());
                ISpaceBlock block = ExtDataStorage.Allocate(bytes.Length);
                block.SetData(bytes);

                if (BHSIndex.ContainsKey(Keyword))
                {
                    // The stored array is copied into a list, extended and written back, so the
                    // new block's position goes last and block order matches write order.
                    var positions = new List<long>((BHSIndex[Keyword] as long[]));
                    positions.Add(block.Position);
                    BHSIndex[Keyword] = positions.ToArray();
                }
                else
                {
                    var position = new long[] { block.Position };
                    BHSIndex.Add(Keyword, position);
                }
                // The buffer is cleared only after the new block's position has been recorded.
                BufferIndex.Clear();
            }
        }
        #endregion
        #endregion
    }
}
