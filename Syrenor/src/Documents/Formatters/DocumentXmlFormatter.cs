/*
 * Converts documents to and from an XML string. Serialize writes a declaration and one Zendarel
 * root holding a Document element per document, each with Field elements that carry Name and
 * Attribute, plus Type when the value is not null. Deserialize selects the same paths and rebuilds
 * the fields. Every value comes back as its inner text string, Type is not read, and a null value
 * returns as an empty string.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Syrenor.Helpers;

namespace Syrenor.Documents.Formatters
{
    /// <summary>
    /// Writes documents as Zendarel/Document/Field elements, with the field value as element text and
    /// its type name lowercased in a Type attribute.
    /// </summary>
    class DocumentXmlFormatter
    {
        /// <summary>
        /// With no documents the result is a declaration and an empty Zendarel root.
        /// </summary>
        public string Serialize(params Document[] documents)
        {
            // Any failure while building the XML is passed on to the caller.
            string xml = "";
            try
            {
                XmlDocument doc = new XmlDocument();

                XmlNode docNode = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                doc.AppendChild(docNode);

                // The root is appended only after all documents are added to it, and it is the
                // single root element the XmlDocument can hold.
                XmlElement zendarelElement = doc.CreateElement(string.Empty, "Zendarel", string.Empty);

                foreach (Document d in documents)
                {
                    XmlElement documentElement = doc.CreateElement(string.Empty, "Document", string.Empty);

                    foreach (Field f in d.Fields)
                    {
                        XmlElement fieldElement = doc.CreateElement(string.Empty, "Field", string.Empty);

                        fieldElement.SetAttribute("Name", f.Name);
                        // Enum.Parse in Deserialize reads back whatever form this ToString gives.
                        fieldElement.SetAttribute("Attribute", f.Attribute.ToString());

                        if (f.Value ==null)
                            fieldElement.InnerText = string.Empty;
                        else
                        {
                            // This is the short type name, so Int32 becomes "int32" and String
                            // becomes "string".
                            string type = f.Value.GetType().Name;
                            fieldElement.SetAttribute("Type", type.ToLower());
                            // The text comes from ToString, so a number's text follows the current
                            // culture.
                            fieldElement.InnerText = f.Value.ToString();
                        }

                        documentElement.AppendChild(fieldElement);
                    }
                    zendarelElement.AppendChild(documentElement);
                }

                doc.AppendChild(zendarelElement);
                // OuterXml returns the declaration and all elements as one unindented string.
                xml = doc.OuterXml;
            }
            catch (Exception)
            {
                throw;
            }
            return xml;
        }

        public List<Document> Deserialize(string xml)
        {
            List<Document> documents = new List<Document>();

            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            // The absolute path matches only Document elements directly under a root named
            // Zendarel; any other root gives an empty list.
            foreach (XmlNode node in doc.SelectNodes("/Zendarel/Document"))
            {
                // The id and boost are not carried in the XML, so they stay as a new Document has
                // them.
                Document document = new Document();
                XmlNodeList fieldSet = node.SelectNodes("Field");

                // Each Field needs both Name and Attribute attributes, or the indexer returns null
                // and reading Value throws.
                foreach (XmlNode fNode in fieldSet)
                {
                    // The value is the inner text, as Serialize writes it.
                    document.Fields.Add(new Field(fNode.Attributes["Name"].Value, fNode.InnerText, (FieldAttributes)Enum.Parse(typeof(FieldAttributes), fNode.Attributes["Attribute"].Value)));
                }

                documents.Add(document);
            }

            return documents;
        }
    }
}
