/*
 * Writes and reads one IndexDocInfo posting in a fixed binary layout, for storage through an
 * IFormatter. Serialize and Deserialize mirror each other: every field is written and read in the
 * same order, so a record with n positions takes 12 + 16n bytes, for example 44 bytes for two
 * positions.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace Syrenor.Index.Formatters
{
    /// <summary>
    /// Binary layout of one posting: 4-byte doc id, 4-byte boost, 4-byte position count, then per
    /// position its start, length, field index and offset, 4 bytes each, little-endian.
    /// </summary>
    [Serializable]
    class IndexDocInfoFormatter : IFormatter
    {
        public SerializationBinder Binder { get; set; }

        public StreamingContext Context { get; set; }

        public ISurrogateSelector SurrogateSelector { get; set; }

        public object Deserialize(Stream serializationStream)
        {
            // leaveOpen is true, so several records can be read one after another from the same
            // stream.
            using (BinaryReader reader = new BinaryReader(serializationStream, Encoding.UTF8, true))
            {
                IndexDocInfo docInfo = new IndexDocInfo(reader.ReadInt32(), reader.ReadSingle());
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    int start = reader.ReadInt32();
                    int length = reader.ReadInt32();
                    int fieldIndex = reader.ReadInt32();
                    int offset = reader.ReadInt32();
                    // The stream holds the field index before the offset, but Position's
                    // constructor takes the offset before the field index, so the arguments are
                    // reordered here to match.
                    docInfo.Positions.Add(new Position(start, length, offset, fieldIndex));
                }
                return docInfo;
            }
        }

        public void Serialize(Stream serializationStream, object graph)
        {
            IndexDocInfo docInfo = (IndexDocInfo)graph;
            // The writer also leaves the stream open, so postings can be appended one after
            // another.
            using (BinaryWriter writer = new BinaryWriter(serializationStream, Encoding.UTF8, true))
            {
                writer.Write(docInfo.DocId);
                writer.Write(docInfo.Boost);
                writer.Write(docInfo.Positions.Count);
                foreach (Position position in docInfo.Positions)
                {
                    writer.Write(position.Start);
                    writer.Write(position.Length);
                    writer.Write(position.FieldIndex);
                    writer.Write(position.Offset);
                }
            }
        }
    }
}
