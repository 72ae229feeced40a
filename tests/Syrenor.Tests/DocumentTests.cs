/*
 * xUnit tests that check documents round-trip through the XML and binary formatters, null values
 * convert and sort correctly, postings and hits survive DataContract serialization, an embedded
 * resource can be read twice, and word splitting finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Antlr.StringTemplate.Collections;
using Syrenor.Analysis;
using Syrenor.Analysis.TokenStreams;
using Syrenor.Documents;
using Syrenor.Documents.Formatters;
using Syrenor.Helpers;
using Syrenor.Index;
using Syrenor.Search;
using Xunit;

namespace Syrenor.Tests
{
    /// <summary>
    /// Documents, their formats and the text analysis that feeds the index.
    /// </summary>
    public class DocumentTests
    {
        /// <summary>
        /// Builds a document with Id 7, an indexed "title" of "hello" and an unstored "note" whose
        /// value is null.
        /// </summary>
        private static Document Sample()
        {
            Document doc = new Document();
            doc.Id = 7;
            doc.Fields.Add(new Field("title", "hello", FieldAttributes.Index));
            doc.Fields.Add(new Field("note", null, FieldAttributes.UnStore));
            return doc;
        }

        [Fact]
        public void DocumentXmlRoundTripsAndFieldNamesStayUnique()
        {
            DocumentXmlFormatter formatter = new DocumentXmlFormatter();

            Document doc = formatter.Deserialize(formatter.Serialize(Sample()))[0];

            Assert.Equal("hello", doc.GetField("title").Value);
            // Assert.Throws needs exactly Exception, not a subclass, so the duplicate "title" must
            // be refused that way. After RemoveAt(0) drops the first field, which is "title" in
            // Sample's order, the same name is accepted again.
            Assert.Throws<Exception>(() => doc.Fields.Add(new Field("title", "again")));
            doc.Fields.RemoveAt(0);
            doc.Fields.Add(new Field("title", "again"));
        }

        [Fact]
        public void DocumentFormatterReadsAStreamThatGivesOneByteAtATime()
        {
            DocumentFormatter formatter = new DocumentFormatter();
            MemoryStream written = new MemoryStream();
            formatter.Serialize(written, Sample());

            // Each Read returns at most one byte, so the formatter has to keep reading until each
            // value is complete rather than rely on a single Read.
            Document doc = (Document)formatter.Deserialize(new OneByteStream(written.ToArray()));

            Assert.Equal(7, doc.Id);
            Assert.Equal("hello", doc.GetField("title").Value);
        }

        [Fact]
        public void NullValuesConvertAndSortFirst()
        {
            // The null "note" becomes an empty string in the data table's row.
            Assert.Equal("", Sample().ToDataTable().Rows[0]["note"]);

            // A null value sorts before any string, here "a".
            Assert.True(new SeqDocInfo(null).CompareTo(new SeqDocInfo("a")) < 0);

            Hashtable dict = new Hashtable();
            dict["a"] = null;
            // The dictionary printer shows a null value as the word null.
            Assert.Equal("{a=null}", CollectionUtils.DictionaryToString(dict));
        }

        [Fact]
        public void IndexEntriesAndHitsGoThroughTheDataContractSerializer()
        {
            IndexDocInfo info = new IndexDocInfo(3, 1.5f);
            // The arguments run start, length, offset, field index, so FieldIndex is 4. The
            // properties have private setters, which DataContractSerializer still fills.
            info.Positions.Add(new Position(1, 2, 0, 4));
            DataContractSerializer serializer = new DataContractSerializer(typeof(IndexDocInfo));
            MemoryStream stream = new MemoryStream();
            serializer.WriteObject(stream, info);
            stream.Position = 0;

            IndexDocInfo copy = (IndexDocInfo)serializer.ReadObject(stream);

            Assert.Equal(3, copy.DocId);
            Assert.Equal(4, copy.Positions[0].FieldIndex);

            serializer = new DataContractSerializer(typeof(MultiSearchHitDoc));
            stream = new MemoryStream();
            // The hit is wrapped with index id 2, which must survive the round trip.
            serializer.WriteObject(stream, new MultiSearchHitDoc(2, new HitDoc(info, null)));
            stream.Position = 0;
            Assert.Equal(2, ((MultiSearchHitDoc)serializer.ReadObject(stream)).IndexId);
        }

        [Fact]
        public void EmbeddedResourceStreamStaysReadableAfterItsText()
        {
            // Reading the text first must not leave the next GetStream call at the end of the
            // stream, where ReadByte would return -1.
            AssemblyHelper.GetText("jquery-latest.js");

            Assert.True(AssemblyHelper.GetStream("jquery-latest.js").ReadByte() >= 0);
        }

        [Fact]
        public void WordSplitWithLookBehindAndTwoCharacterWindowsEnds()
        {
            WordTokenStream words = new WordTokenStream(new SimpleTokenStream("abcdef"), WordProcessType.Forward);
            words.Dict = new Hashtable { { "xy", null } };
            words.WordMaxLength = 2;
            // The dictionary matches none of the text and the window is 2 characters, so every
            // character comes out as its own word.
            words.EnableLookbehind = true;

            List<string> keywords = new List<string>();
            // The split runs on a task and Wait gives up after five seconds, so a split that never
            // ends fails the test instead of hanging it.
            System.Threading.Tasks.Task split = System.Threading.Tasks.Task.Run(() =>
            {
                while (words.Next())
                {
                    keywords.Add(words.Current.Keyword);
                }
            });

            Assert.True(split.Wait(5000));
            Assert.Equal(new[] { "a", "b", "c", "d", "e", "f" }, keywords);
        }

        private sealed class OneByteStream : MemoryStream
        {
            public OneByteStream(byte[] data) : base(data) { }

            /// <summary>
            /// Caps every read at one byte so that callers must loop.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                return base.Read(buffer, offset, Math.Min(count, 1));
            }
        }
    }
}
