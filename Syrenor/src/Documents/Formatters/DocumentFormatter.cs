/*
 * Converts a Document to and from a flat binary layout: a 4-byte id, a 4-byte boost, then for each
 * field one attribute byte, a length-prefixed UTF-8 name and a length-prefixed value, with numbers
 * in the machine's byte order as BitConverter gives them. Serialize writes this layout and
 * Deserialize reads it back field by field until the stream ends. Values pass through
 * ObjectConverter, and also through CompressionHelper when the Compress flag is set. UnStore
 * fields are written with a zero length and come back with a null value. ReadFully is also used by
 * PartialDocumentFormatter.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using Syrenor.Helpers;

namespace Syrenor.Documents.Formatters
{
    [Serializable]
    class DocumentFormatter : IFormatter
    {
        #region Member Data

        private SerializationBinder _binder;
        private StreamingContext _context;
        /// <summary>
        /// Serializing the formatter itself leaves the selector out, while the binder and context
        /// are kept.
        /// </summary>
        [NonSerialized]
        private ISurrogateSelector _selector;

        #endregion

        #region Properties

        /// <summary>
        /// Get or set de SerializationBinder.
        /// </summary>
        public SerializationBinder Binder
        {
            get { return _binder; }
            set { _binder = value; }
        }

        /// <summary>
        /// Get or set the StreamingContext.
        /// </summary>
        public StreamingContext Context
        {
            get { return _context; }
            set { _context = value; }
        }

        /// <summary>
        /// Get or set the ISurrogateSelector.
        /// </summary>
        public ISurrogateSelector SurrogateSelector
        {
            get { return _selector; }
            set { _selector = value; }
        }        

        #endregion

        #region Function Member

        /// <summary>
        /// Reads until count bytes are in the buffer or the stream ends, as one Read may return
        /// fewer bytes than asked for.
        /// </summary>
        internal static void ReadFully(Stream stream, byte[] buffer, int count)
        {
            int done = 0, n;
            // The loop ends when count bytes are in or Read returns 0 at end of stream. For
            // example, with count 4, a first Read of 3 and a second of 1 give done = 4. On a short
            // stream the rest of the buffer keeps its earlier bytes, and the caller is not told.
            while (done < count && (n = stream.Read(buffer, done, count - done)) > 0)
                done += n;
        }

        /// <summary>
        /// Deserialize the serialization stream.
        /// </summary>
        /// <param name="serializationStream">Serialization stream for convert.</param>
        /// <returns>The object converted.</returns>
        public object Deserialize(Stream serializationStream)
        {
            Stream stream = serializationStream;
            Document doc = new Document();

            // This 4-byte buffer is reused for the id, the boost and every length prefix.
            byte[] buffer = new byte[4];            
            ReadFully(stream, buffer, 4);
            doc.Id = BitConverter.ToInt32(buffer, 0);
            ReadFully(stream, buffer, 4);
            doc.Boost = BitConverter.ToSingle(buffer, 0);

            byte attr;
            int read;
            string name = null;
            object value = default(object);
            int length;
            byte[] bytes = null;
            // No field count is stored, so fields run to the end of the stream, and the stream
            // must hold exactly one document.
            while ((read = stream.ReadByte()) != -1)
            {
                attr = (byte)read;
                ReadFully(stream, buffer, 4);
                length = BitConverter.ToInt32(buffer, 0);
                byte[] nameStream = new byte[length];
                ReadFully(stream, nameStream, nameStream.Length);
                name = Encoding.UTF8.GetString(nameStream);

                ReadFully(stream, buffer, 4);
                length = BitConverter.ToInt32(buffer, 0);
                // Resetting to null keeps a zero-length entry, such as an UnStore field, from
                // taking the previous field's value.
                value = null;
                if (length > 0)
                {
                    bytes = new byte[length];
                    ReadFully(stream, bytes, bytes.Length);

                    // Decompression comes before conversion, the reverse of Serialize, which
                    // converts first and then compresses.
                    if ((attr & (byte)FieldAttributes.Compress) == (byte)FieldAttributes.Compress)
                    {
                        bytes = CompressionHelper.Decompress(bytes);
                    }

                    value = ObjectConverter.BytesToObject(bytes);
                }

                doc.Fields.Add(new Field(name, value, (FieldAttributes)attr));
            }

            return doc;
        }

        /// <summary>
        /// Serializes an object, or graph of connected objects, to the given stream.
        /// </summary>
        /// <param name="serializationStream">Stream to place serialized data into.</param>
        /// <param name="graph">Root of graph of objects to serialize.</param>
        public void Serialize(Stream serializationStream, object graph)
        {            
            // graph must be a Document; anything else makes doc null, and the next line throws.
            Document doc = graph as Document;
            Stream stream = serializationStream;

            byte[] docId = BitConverter.GetBytes(doc.Id);
            stream.Write(docId, 0, docId.Length);
            byte[] boost = BitConverter.GetBytes(doc.Boost);
            stream.Write(boost, 0, boost.Length);

            foreach (Field f in doc.Fields)
            {
                // The attribute goes out as one byte, matching the single ReadByte in Deserialize.
                stream.WriteByte((byte)f.Attribute);
                byte[] name = Encoding.UTF8.GetBytes(f.Name);
                // The prefix counts UTF-8 bytes, not characters: "Größe" has 5 characters but 7
                // bytes.
                stream.Write(BitConverter.GetBytes(name.Length), 0, 4);
                stream.Write(name, 0, name.Length);

                // An UnStore field keeps its attribute and name, but its value is replaced by a
                // zero length.
                if ((f.Attribute & FieldAttributes.UnStore) != FieldAttributes.UnStore)
                {
                    byte[] value = ObjectConverter.ObjectToBytes(f.Value);

                    if ((f.Attribute & FieldAttributes.Compress) == FieldAttributes.Compress)
                    {
                        value = CompressionHelper.Compress(value);
                    }

                    // The length written is the length after compression, so Deserialize reads
                    // exactly those bytes before it decompresses.
                    stream.Write(BitConverter.GetBytes(value.Length), 0, 4);
                    stream.Write(value, 0, value.Length);
                }
                else
                {
                    stream.Write(BitConverter.GetBytes(0), 0, 4);
                }
            }
        }

        #endregion
    }
}
