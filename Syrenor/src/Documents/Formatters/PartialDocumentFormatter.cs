/*
 * Reads and writes the same binary layout as DocumentFormatter, limited to the field names given
 * at construction. Serialize writes the id, the boost and only the listed fields, so
 * DocumentFormatter can read its output as a document with just those fields. Deserialize reads
 * every field header but decodes only the values of listed fields; it seeks past the others and
 * still adds them with a null value. Names are matched by List.Contains, which is case-sensitive
 * and ordinal.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using Syrenor.Helpers;

namespace Syrenor.Documents.Formatters
{
    [Serializable]
    class PartialDocumentFormatter : IFormatter
    {
        /// <summary>
        /// This list is set once by the constructor and searched linearly for every field.
        /// </summary>
        private List<string> _fieldnames;
        #region Member Data

        private SerializationBinder _binder;
        private StreamingContext _context;
        /// <summary>
        /// Serializing the formatter leaves the selector out, as in DocumentFormatter.
        /// </summary>
        [NonSerialized]
        private ISurrogateSelector _selector;

        #endregion

        /// <summary>
        /// With no names, Serialize writes only the id and boost, and Deserialize gives every field
        /// a null value.
        /// </summary>
        public PartialDocumentFormatter(params string[] fieldnames)
        {
            _fieldnames = new List<string>(fieldnames);
        }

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
        /// Deserialize the serialization stream.
        /// </summary>
        /// <param name="serializationStream">Serialization stream for convert.</param>
        /// <returns>The object converted.</returns>
        public object Deserialize(Stream serializationStream)
        {
            Stream stream = serializationStream;
            Document doc = new Document();

            byte[] buffer = new byte[4];
            // The header is read in the same order Serialize writes it, through the shared
            // ReadFully.
            DocumentFormatter.ReadFully(stream, buffer, 4);
            doc.Id = BitConverter.ToInt32(buffer, 0);
            DocumentFormatter.ReadFully(stream, buffer, 4);
            doc.Boost = BitConverter.ToSingle(buffer, 0);

            byte attr;
            int read;
            string name = null;
            object value = default(object);
            int length;
            byte[] bytes = null;
            while ((read = stream.ReadByte()) != -1)
            {
                attr = (byte)read;
                DocumentFormatter.ReadFully(stream, buffer, 4);
                length = BitConverter.ToInt32(buffer, 0);
                byte[] nameStream = new byte[length];
                DocumentFormatter.ReadFully(stream, nameStream, nameStream.Length);
                name = Encoding.UTF8.GetString(nameStream);
                // Reset before branching, so both skipped fields and zero-length values end up
                // null.
                value = null;

                // Unlisted fields are skipped with Seek, so the stream must support seeking or
                // this call throws.
                if (!_fieldnames.Contains(name))
                {
                    DocumentFormatter.ReadFully(stream, buffer, 4);
                    length = BitConverter.ToInt32(buffer, 0);
                    // The seek is relative: a length of 120 moves 120 bytes forward, to the next
                    // field's attribute byte.
                    stream.Seek(length, System.IO.SeekOrigin.Current);
                }

                else
                {
                    DocumentFormatter.ReadFully(stream, buffer, 4);
                    length = BitConverter.ToInt32(buffer, 0);
                    if (length > 0)
                    {
                        bytes = new byte[length];
                        DocumentFormatter.ReadFully(stream, bytes, bytes.Length);

                        if ((attr & (byte)FieldAttributes.Compress) == (byte)FieldAttributes.Compress)
                        {
                            bytes = CompressionHelper.Decompress(bytes);
                        }

                        value = ObjectConverter.BytesToObject(bytes);
                    }
                }

                // Both branches reach this line, so the document lists every stored field name,
                // even those whose values were skipped.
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
                // Unlisted fields are dropped entirely, attribute and name included, unlike
                // Deserialize, which keeps them as null.
                if(!_fieldnames.Contains(f.Name))
                    continue;

                stream.WriteByte((byte)f.Attribute);
                byte[] name = Encoding.UTF8.GetBytes(f.Name);
                stream.Write(BitConverter.GetBytes(name.Length), 0, 4);
                stream.Write(name, 0, name.Length);

                // UnStore fields get a zero length, which reads back as null.
                if ((f.Attribute & FieldAttributes.UnStore) != FieldAttributes.UnStore)
                {
                    byte[] value = ObjectConverter.ObjectToBytes(f.Value);

                    if ((f.Attribute & FieldAttributes.Compress) == FieldAttributes.Compress)
                    {
                        value = CompressionHelper.Compress(value);
                    }

                    // The length is taken after compression, matching what Deserialize reads.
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
