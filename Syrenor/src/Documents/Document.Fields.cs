/*
 * Looks up a document's field by name through the document's indexer.
 */
namespace Syrenor.Documents
{
    sealed partial class Document
    {
        public Field GetField(string fieldname)
        {
            return this[fieldname];
        }
    }
}
