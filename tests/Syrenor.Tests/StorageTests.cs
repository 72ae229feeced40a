/*
 * Tests of the logical file system kept in one stream and the structures built on it.
 * LogicDirectory files survive a flush and a reopen over the same MemoryStream, names match after
 * surrounding spaces are trimmed and by wildcard pattern, and a shrink made with SetLength is
 * kept. SimpleTag enumerates one item per allocation and starts again after Reset.
 * BigHashStorageCore keeps every remaining key through successive removals, BigHashStorage
 * enumerates past empty segment directories when reopened from an info file, and BigList indexes
 * across a small SubSize and removes a single occurrence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Syrenor.Collections;
using Syrenor.IO;
using Syrenor.SpaceManagement;
using Xunit;

namespace Syrenor.Tests
{
    /// <summary>
    /// The logical file system in one stream, the space blocks under it and the big collections
    /// kept in it.
    /// </summary>
    public class StorageTests
    {
        [Fact]
        public void LogicDirectoryReopensWithItsFilesAndFindsThemByPattern()
        {
            MemoryStream store = new MemoryStream();
            LogicDirectory dir = new LogicDirectory(store);
            using (Stream file = dir.New("data.dat"))
            {
                file.Write(Encoding.UTF8.GetBytes("hello"), 0, 5);
            }
            dir.New("adat").Close();
            // The flush comes before a second LogicDirectory is built over the same stream, which
            // is how the test shows the files persist.
            dir.Flush();

            LogicDirectory reopened = new LogicDirectory(store);
            // The surrounding spaces in the name still open data.dat.
            using (Stream file = reopened.Open(" data.dat "))
            {
                byte[] buffer = new byte[5];
                Assert.Equal(5, file.Read(buffer, 0, 5));
                Assert.Equal("hello", Encoding.UTF8.GetString(buffer));
            }
            // adat ends in dat but has no dot, so *.dat matches only data.dat.
            Assert.Equal(new[] { "data.dat" }, reopened.SearchFiles("*.dat"));
        }

        [Fact]
        public void LogicStreamShrinkIsKeptAndReadsNothingPastTheNewEnd()
        {
            MemoryStream store = new MemoryStream();
            LogicDirectory dir = new LogicDirectory(store);
            // Twenty writes of 300 bytes make a 6000-byte file.
            using (Stream file = dir.New("f", true))
            {
                byte[] chunk = new byte[300];
                for (int i = 0; i < 20; i++)
                {
                    file.Write(chunk, 0, chunk.Length);
                }
            }
            dir.Flush();

            LogicDirectory reopened = new LogicDirectory(store);
            using (Stream file = reopened.Open("f"))
            {
                // After the file shrinks to 100 bytes, a read at the new end gives zero bytes.
                file.SetLength(100);
                file.Seek(100, SeekOrigin.Begin);
                Assert.Equal(0, file.Read(new byte[50], 0, 50));
            }
            reopened.Flush();

            // A third directory over the same stream sees the length of 100 that the flush above
            // kept.
            using (Stream file = new LogicDirectory(store).Open("f"))
            {
                Assert.Equal(100, file.Length);
            }
        }

        [Fact]
        public void SpaceBlocksEnumerateOncePerBlockAndAgainAfterReset()
        {
            // A tag with no allocations enumerates nothing.
            Assert.Empty(new SimpleTag(new MemoryStream()));

            SimpleTag tag = new SimpleTag(new MemoryStream());
            tag.Allocate(10);
            tag.Allocate(20);
            // Two allocations give two items and then the end.
            IEnumerator<ISpaceBlock> blocks = tag.GetEnumerator();
            Assert.True(blocks.MoveNext());
            Assert.True(blocks.MoveNext());
            Assert.False(blocks.MoveNext());

            blocks.Reset();
            Assert.True(blocks.MoveNext());
        }

        [Fact]
        public void HashStorageFindsEveryKeyLeftAfterRemovals()
        {
            BigHashStorageCore table = new BigHashStorageCore(new LogicDirectory(new MemoryStream()), 8, 1);
            List<string> keys = new List<string>();
            for (int i = 0; i < 8; i++)
            {
                keys.Add("key" + i);
                table.Insert("key" + i, i);
            }

            // Keys are removed front first, and after each removal every key still listed must be
            // found, until all eight are gone.
            while (keys.Count > 0)
            {
                table.Remove(keys[0]);
                keys.RemoveAt(0);
                foreach (string key in keys)
                {
                    Assert.True(table.Contains(key), key);
                }
            }

            // The emptied table still accepts an insert and gives the value back by its key.
            table.Insert("again", 1);
            Assert.Equal(1, table["again"]);
        }

        [Fact]
        public void HashStorageEnumeratesPastEmptySegmentsAndReopensWithAFractionalN()
        {
            LogicDirectory root = new LogicDirectory(new MemoryStream());
            for (int i = 0; i < 3; i++)
            {
                // Only the last of the three segments, 0.sub to 2.sub, holds an entry, so
                // enumeration has to step past the first two empty ones.
                BigHashStorageCore segment = new BigHashStorageCore(root.NewDirectory(i + ".sub"), 4, 1.5);
                if (i == 2)
                {
                    segment.Insert("k", "v");
                }
                segment.Flush();
            }
            using (StreamWriter info = new StreamWriter(root.New("info.xml"), Encoding.UTF8))
            {
                // The info file gives N as 1.5, the same value each segment was built with, and a
                // next size of 8.
                info.Write("<Zendarel.BHS><N>1.5</N><NextSize>8</NextSize></Zendarel.BHS>");
            }

            BigHashStorage table = new BigHashStorage(root);
            // Exactly one entry, k, is found.
            IDictionaryEnumerator entries = table.GetEnumerator();
            Assert.True(entries.MoveNext());
            Assert.Equal("k", entries.Key);
            Assert.False(entries.MoveNext());
        }

        [Fact]
        public void BigListIndexesAcrossBucketsAndRemovesOneOccurrence()
        {
            BigList list = new BigList(new LogicDirectory(new MemoryStream()));
            // A SubSize of 2 is smaller than the three items added below.
            list.SubSize = 2;

            // Add returns each item's index, and null is stored and found like any other value.
            Assert.Equal(0, list.Add("a"));
            Assert.Equal(1, list.Add(null));
            Assert.Equal(2, list.Add("a"));
            Assert.Equal(1, list.IndexOf(null));
            Assert.True(list.Contains(null));

            // Remove drops only the first a, so the count goes from 3 to 2 and the second a moves
            // from index 2 to index 1.
            list.Remove("a");
            Assert.Equal(2, list.Count);
            Assert.Equal(1, list.IndexOf("a"));
        }
    }
}
