/*
 * Writes and reads one SeqDocInfo sort-sequence entry through an IFormatter. The byte length of
 * the value is written first, so Deserialize knows how many bytes to pass to ObjectConverter
 * before it reads the doc id and boost. A 5-byte value gives a 17-byte record.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Syrenor.Helpers;

namespace Syrenor.Index.Formatters
{
    /// <summary>
    /// Binary layout of one sequence entry: 4-byte length of the value, the value as
    /// ObjectConverter writes it, 4-byte doc id and 4-byte boost, little-endian.
    /// </summary>
    [Serializable]
    class SeqDocInfoFormatter : IFormatter
    {
        public SerializationBinder Binder { get; set; }

        public StreamingContext Context { get; set; }

        public ISurrogateSelector SurrogateSelector { get; set; }

        public object Deserialize(Stream serializationStream)
        {
            using (BinaryReader reader = new BinaryReader(serializationStream, Encoding.UTF8, true))
            {
                // ReadInt32 runs first as the argument of ReadBytes, which gives the exact length
                // of the value.
                object value = ObjectConverter.BytesToObject(reader.ReadBytes(reader.ReadInt32()));
                // The doc id is read into a local before the boost, matching the order Serialize
                // writes them.
                int docId = reader.ReadInt32();
                return new SeqDocInfo(value, docId, reader.ReadSingle());
            }
        }

        public void Serialize(Stream serializationStream, object graph)
        {
            SeqDocInfo docInfo = (SeqDocInfo)graph;
            byte[] value = ObjectConverter.ObjectToBytes(docInfo.Value);
            using (BinaryWriter writer = new BinaryWriter(serializationStream, Encoding.UTF8, true))
            {
                writer.Write(value.Length);
                writer.Write(value);
                writer.Write(docInfo.DocId);
                writer.Write(docInfo.Boost);
            }
        }
    }
}
