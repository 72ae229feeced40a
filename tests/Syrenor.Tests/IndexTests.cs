/*
 * Tests that build an in-memory index, add small documents with one indexed and one sortable
 * field, and check keyword, prefix, wildcard and sort-value lookups. They also check that keyword
 * postings and document lists page correctly once their data spans blocks, and that sorters and
 * filters compare equal only when kind, direction or members match. Each test builds its own
 * storage over fresh memory streams, so no state passes between tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syrenor.Collections;
using Syrenor.Documents;
using Syrenor.Index;
using Syrenor.Index.Storages;
using Syrenor.IO;
using Syrenor.Search;
using Syrenor.SpaceManagement;
using Xunit;

namespace Syrenor.Tests
{
    /// <summary>
    /// The index manager over its storages, and the rules the searchers compare and sort with.
    /// </summary>
    public class IndexTests
    {
        private static IndexManager NewIndex()
        {
            RAMIndexStorage storage = new RAMIndexStorage();
            // The storage is opened before the manager receives it, so every caller of NewIndex
            // gets an index it can add to at once.
            storage.OpenOrCreate();
            return new IndexManager { Storage = storage };
        }

        /// <summary>
        /// City is indexed for keyword lookups, while rank is kept only as a sort value and read
        /// back through SelectSequence.
        /// </summary>
        private static Document Doc(string city, int rank)
        {
            Document doc = new Document();
            doc.Fields.Add(new Field("city", city, FieldAttributes.Index));
            doc.Fields.Add(new Field("rank", rank, FieldAttributes.Sort));
            return doc;
        }

        [Fact]
        public void IndexedDocumentsAreFoundByKeywordWildcardAndSortValue()
        {
            IndexManager index = NewIndex();
            index.Add(Doc("paris", 5));
            // This is checked while only paris is indexed, so lyon must be absent before it is
            // added.
            Assert.Empty(index.SelectIndex("city", "lyon"));
            index.Add(Doc("lyon", 3));
            index.Add(Doc("lille", 4));

            // Of paris, lyon and lille, only lyon starts with ly, and in l?o* the ? takes y and *
            // takes n, while lille fails at its third letter.
            Assert.Equal(new[] { "lyon" }, index.SelectPrefixKeyword("ly"));
            Assert.Equal(new[] { "lyon" }, index.SelectWildcardKeyword("l?o*"));
            // Sort values come back by position in the order added: 0 is paris (5), 1 is lyon (3)
            // and 2 is lille (4).
            Assert.Equal(5, index.SelectSequence("rank", 0).Value);
            Assert.Equal(3, index.SelectSequence("rank", 1).Value);
            Assert.Equal(4, index.SelectSequence("rank", 2).Value);
        }

        [Fact]
        public void KeywordPostingsAndDocumentsPageAcrossBlocksOfAnySize()
        {
            FSFieldKeywordIndex postings = new FSFieldKeywordIndex(
                new BigHashStorageCore(new LogicDirectory(new MemoryStream()), 4, 1), new SimpleTag(new MemoryStream()), "k");
            for (int id = 0; id < 1009; id++)
            {
                postings.Add(new IndexDocInfo(id, 1));
                // A flush partway through, after ids 0 to 4, leaves the postings split between
                // flushed and later data.
                if (id == 4)
                {
                    postings.Flush();
                }
            }

            // Ids were added as 0 to 1008, so taking 3 starting from 1002 gives 1002, 1003 and
            // 1004.
            Assert.Equal(new[] { 1002, 1003, 1004 }, postings.Take(1002, 3).Select(d => d.DocId));

            FSDocMainList documents = new FSDocMainList(new LogicDirectory(new MemoryStream()));
            documents.Add(Doc("paris", 1));
            documents.Add(Doc("lyon", 2));
            // Take with no argument gives both documents, and Take(1) gives exactly one of the
            // two.
            Assert.Equal(2, documents.Take().Count);
            Assert.Single(documents.Take(1));
        }

        [Fact]
        public void SortersAndFiltersAreEqualOnlyForTheSameKindAndDirection()
        {
            Assert.False(new ScoreSorter(true).Equals(new ScoreSorter(false)));
            Assert.False(new ScoreSorter().Equals(new DocIdSorter(true)));
            Assert.False(new DocIdSorter(true).Equals(new DocIdSorter(false)));
            // Equals on null gives false rather than throwing.
            Assert.False(new Term("a", 1).Equals(null));

            MultiSorter sorters = new MultiSorter(new ScoreSorter(), new DocIdSorter(true));
            // A MultiSorter equals itself and equals another built from equal sorters in the same
            // order.
            Assert.True(sorters.Equals(sorters));
            Assert.True(sorters.Equals(new MultiSorter(new ScoreSorter(), new DocIdSorter(true))));

            IHitsFilter filter = new FieldFilter("rank", 1, 2);
            // Filter lists of different lengths differ even when every member is the same filter.
            Assert.False(new MultiFilter(filter).Equals(new MultiFilter(filter, filter)));
            Assert.False(new MultiFilter(filter).Equals(null));
        }
    }
}
