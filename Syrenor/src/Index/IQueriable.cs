/*
 * Gives the searchers read access to an index: document counts, stored documents by number, a
 * keyword's postings in one field, keyword lookups by prefix, postfix, wildcard or regex, and the
 * sorted values of a sort field.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Syrenor.Documents;

namespace Syrenor.Index
{
    /// <summary>
    /// The query side of an index, as the searchers read it.
    /// </summary>
    interface IQueriable
    {
        int DocCount { get; }

        int MaxDocId { get; }

        Document SelectFirstDoc();

        Document SelectDoc(int docId);

        /// <summary>
        /// Takes the formatter used to decode the stored document.
        /// </summary>
        Document SelectDoc(int docId, IFormatter formatter);

        List<IndexDocInfo> SelectIndex(string fieldName, string keyword, int length);

        List<string> SelectPrefixKeyword(string prefix);

        List<string> SelectPostfixKeyword(string postfix);

        List<string> SelectWildcardKeyword(string wildcard);

        List<string> SelectRegexKeyword(string pattern, RegexOptions options);

        List<SeqDocInfo> SelectSequence(string fieldName, object min, object max, bool asc, int length);

        SeqDocInfo SelectSequence(string fieldName, int docId);
    }
}
