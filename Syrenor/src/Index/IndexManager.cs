/*
 * Maintains an in-memory full-text and sort index over documents and serves it as a JSON web
 * service. Add gives each document the next numeric id and appends it to the document list. For
 * each field it then does two things: it records keyword postings per field and adds new keywords
 * to a forward-sorted and a character-reversed keyword list, and it inserts sort values into a
 * per-field ordered list with a map from doc id to position. The keyword lookups read the two
 * keyword lists, SelectIndex reads the postings, and the SelectSequence overloads read the ordered
 * sort lists. Delete only marks ids in a set, so documents stay stored, and all state lives in
 * Storage, which OpenOrCreate loads and Close saves.
 */
#region using...
using System;
using System.Collections.Generic;
using System.Linq;
using Syrenor.Analysis;
using Syrenor.Documents;
using Syrenor.Helpers;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Text.RegularExpressions;
#endregion
namespace Syrenor.Index
{
    /// <summary>
    /// Publishes the class as a WCF service; with JavascriptCallbackBehavior a JSON reply can be
    /// wrapped in the function named by the callback query parameter.
    /// </summary>
    [ServiceBehavior(Namespace = "http://search.example/zendarel/Index")]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [JavascriptCallbackBehavior(UrlParameterName = "callback")]
    class IndexManager : IIndexer
    {

        #region Storage/Analyzer Property ...
        /// <summary>
        /// 索引存储服务
        /// </summary>
        public IIndexStorage Storage { get; set; }
        /// <summary>
        /// 文本分析器
        /// </summary>
        public IAnalyzer Analyzer { get; set; }

        #endregion

        public List<string> IndexFieldNames {
            [WebGet(RequestFormat = WebMessageFormat.Json)]
            get {
                // Returns a fresh copy of the indexed field names, so a caller changing the list
                // does not alter the storage.
                return new List<string>(Storage.FieldIndexCollection.FieldNames); }
        }

        public int KeywordCount {
            [WebGet(RequestFormat = WebMessageFormat.Json)]
            get {
                // Counts OrderedKeyList entries; Add inserts a keyword once for each field that
                // first holds it, so the same word in two fields counts twice.
                return Storage.OrderedKeyList.InnerList.Count; }
        }


        public List<string> SortFieldNames {
            [WebGet(RequestFormat = WebMessageFormat.Json)]
            get {
                // Also a copy, here of the sort field names.
                return new List<string>(Storage.FieldSeqCollection.FieldNames); }
        }

        #region Index API

        /// <summary>
        /// 加入索引
        /// </summary>
        /// <param name="doc"></param>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public void Add(Document doc)
        {
            // Every write and most reads lock this same instance, so a locked reader never sees
            // the several structures Add updates half-built.
            lock(this)
            {
                //字段序号
                int fieldPosition = 0;

                //文档编号采用数值类型
                //服务于IDocMap结构分析
                if(Storage.DocMainList.Count > 0)
                    doc.Id = Storage.DocMainList.Last().Id + 1;
                else
                    doc.Id = 0;

                // Ids are the last stored id plus one, and the first document gets 0, so
                // DocMainList stays ascending by Id while documents enter through Add; SelectDoc,
                // MinDocId and MaxDocId depend on that order. E.g. a last id of 41 gives the new
                // document 42.
                Storage.DocMainList.Add(doc);

                // fieldPosition counts every field in doc.Fields, indexed or not, so it is the
                // field's ordinal in the document and goes into each Position.
                foreach(Field field in doc.Fields)
                {
                    //被标识为索引
                    //加入到FieldIndexCollection
                    if((field.Attribute & FieldAttributes.Index) == FieldAttributes.Index)
                    {
                        // Each field name has its own posting table, so postings of different
                        // fields never mix.
                        IFieldIndex fieldInvertedList = Storage.FieldIndexCollection.OpenOrCreate(field.Name);

                        //被标识为分析
                        if((field.Attribute & FieldAttributes.Analyse) == FieldAttributes.Analyse)
                        {
                            // A null stream is tolerated: the loop condition checks it, and the
                            // field then yields no keywords.
                            using(ITokenStream tokenStream = Analyzer.GetTokenStream(field))
                            {
                                //词频量
                                int frequency = 0;

                                // frequency is the token's ordinal within this field: 0 for the
                                // first token, 1 for the second, and so on.
                                while(tokenStream != null && tokenStream.Next())
                                {
                                    //构建全局有序关键词列表 和倒排关键词向量
                                    if(!fieldInvertedList.ContainsKey(tokenStream.Current.Keyword))
                                    {
                                        // The global keyword lists grow only when this field has
                                        // no entry for the keyword yet, so a keyword first seen in
                                        // another field is inserted again; that is why the keyword
                                        // queries apply Distinct. The reversed copy serves suffix
                                        // search.
                                        string reversedKeyword = StringHelper.ReverseString(tokenStream.Current.Keyword);

                                        Storage.OrderedKeyList.Insert(tokenStream.Current.Keyword);

                                        Storage.InvertedKeyList.Insert(reversedKeyword);
                                    }

                                    // Each keyword maps to its list of IndexDocInfo, one per
                                    // document that holds it.
                                    IFieldKeywordIndex keywordDocList = fieldInvertedList.OpenOrCreate(tokenStream.Current.Keyword);

                                    // Ids only grow, so the current document's entry, if it
                                    // exists, is the last one; a repeated token reuses it and only
                                    // adds a Position. E.g. the text 'a b a' yields one entry for
                                    // 'a' with positions of frequency 0 and 2.
                                    IndexDocInfo keywordDocInfo = keywordDocList.LastBufferedDoc();

                                    if(keywordDocInfo == null || keywordDocInfo.DocId != doc.Id)
                                    {
                                        keywordDocInfo = new IndexDocInfo(doc.Id, doc.Boost);

                                        keywordDocList.Add(keywordDocInfo);
                                    }

                                    // Start and Length locate the token in the field text.
                                    keywordDocInfo.Positions.Add(new Position(tokenStream.Current.Start,
                                                                                tokenStream.Current.Length, frequency, fieldPosition));
                                    frequency++;
                                }
                            }
                        }
                        else
                        {
                            //整个字段值作为一个关键词
                            string keyword = field.Value.ToString();

                            // Unanalysed fields index their whole value as one keyword, so 'New
                            // York' is stored as that single keyword rather than as two words.
                            if(!fieldInvertedList.ContainsKey(keyword))
                            {
                                string reversedKeyword = StringHelper.ReverseString(keyword);

                                Storage.OrderedKeyList.Insert(keyword);

                                Storage.InvertedKeyList.Insert(reversedKeyword);
                            }

                            IFieldKeywordIndex keywordDocList = fieldInvertedList.OpenOrCreate(keyword);

                            // The same one-entry-per-document rule as the analysed branch applies;
                            // the Count check gives null on an empty list.
                            IndexDocInfo keywordDocInfo = keywordDocList.Count > 0 ? keywordDocList.LastBufferedDoc() : null;

                            if(keywordDocInfo == null || keywordDocInfo.DocId != doc.Id)
                            {
                                keywordDocInfo = new IndexDocInfo(doc.Id, doc.Boost);

                                keywordDocList.Add(keywordDocInfo);
                            }

                            // The position spans the whole value from offset 0.
                            keywordDocInfo.Positions.Add(new Position(0, keyword.Length, fieldPosition));
                        }
                    }

                    //被标识为排序字段
                    //加入到FieldSeqCollection
                    //同时加入Storage.FieldSeqReversedIndexCollection
                    if((field.Attribute & FieldAttributes.Sort) == FieldAttributes.Sort)
                    {
                        // Sort fields keep every document's value in one list per field name,
                        // ordered by SeqDocInfo comparison.
                        IFieldSeq fieldSeqInvertedList = Storage.FieldSeqCollection.OpenOrCreate(field.Name);

                        SeqDocInfo info = new SeqDocInfo(field.Value, doc.Id, doc.Boost);

                        // GetItemIndex gives the position where the new entry is inserted, which
                        // keeps the list ordered.
                        int index = BinarySearchHelper.GetItemIndex(fieldSeqInvertedList.InnerList, info);

                        fieldSeqInvertedList.Insert(index, info);

                        IFieldSeqReversedIndex fieldSeqReversedIndex = Storage.FieldSeqReversedIndexCollection.OpenOrCreate(field.Name);

                        // The reversed index maps a doc id to its entry's position in the ordered
                        // list; growing it to doc.Id+1 slots makes doc.Id a valid slot.
                        fieldSeqReversedIndex.IncreaseTo(doc.Id + 1);

                        // Example: the list holds doc 3 at 0 and doc 5 at 1; a new doc 8 inserted
                        // at 1 is mapped to 1, and the loop below remaps doc 5 to 2. This loop
                        // makes each insert linear in the list length.
                        fieldSeqReversedIndex.Set(doc.Id, index);

                        // The entries after the new one moved up one place.
                        for(int i = index + 1; i < fieldSeqInvertedList.Count; i++)
                            fieldSeqReversedIndex.Set(fieldSeqInvertedList.Single(i).DocId, i);
                    }

                    fieldPosition++;
                }
            }
        }

        /// <summary>
        /// 删除索引
        /// </summary>
        /// <param name="doc"></param>
        public void Delete(Document doc)
        {
            Delete(doc.Id);
        }

        /// <summary>
        /// 删除索引
        /// </summary>
        /// <param name="docId"></param>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public void Delete(int docId)
        {
            lock(this)
            {
                // Deletion only records the id; the document, its postings and its sort entries
                // stay in place, which lets Undelete restore it. Deleting an id twice has no
                // further effect.
                if(!Storage.DeletedDocIdSet.Contains(docId))
                    Storage.DeletedDocIdSet.Add(docId);
            }
        }

        /// <summary>
        /// 撤销删除
        /// </summary>
        /// <param name="doc"></param>
        public void Undelete(Document doc)
        {
            Undelete(doc.Id);
        }

        /// <summary>
        /// 撤销删除
        /// </summary>
        /// <param name="docId"></param>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public void Undelete(int docId)
        {
            lock(this)
            {
                // Undeleting an id that was never deleted does nothing.
                if(Storage.DeletedDocIdSet.Contains(docId))
                    Storage.DeletedDocIdSet.Remove(docId);
            }
        }

        /// <summary>
        /// 撤销所有删除
        /// </summary>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public void UndeleteAll()
        {
            lock(this)
            {
                // Restores every deleted document at once, since none was removed from storage.
                Storage.DeletedDocIdSet.Clear();
            }
        }

        /// <summary>
        /// 文档数量
        /// </summary>
        public int DocCount
        {
            [WebGet(RequestFormat = WebMessageFormat.Json)]
            get {
                // Deleted documents are still counted, because Delete leaves DocMainList
                // untouched.
                return Storage.DocMainList.Count; }
        }

        /// <summary>
        /// 最大文档编号
        /// </summary>
        public int MaxDocId
        {
            [WebGet(RequestFormat = WebMessageFormat.Json)]
            get {
                // Relies on ascending ids, so the last stored document has the largest id; -1
                // means there are no documents.
                return Storage.DocMainList.Count > 0 ? Storage.DocMainList.Last().Id : -1; }
        }

        /// <summary>
        /// 最小文档编号
        /// </summary>
        public int MinDocId
        {
            [WebGet(RequestFormat = WebMessageFormat.Json)]
            get {
                // The first stored document has the smallest id, normally 0; -1 when empty.
                return Storage.DocMainList.Count > 0 ? Storage.DocMainList.First().Id : -1; }
        }

        /// <summary>
        /// 取得首位的文档对象
        /// </summary>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public Document SelectFirstDoc()
        {
            // Returns null when there is no storage, no list or no document.
            if(Storage == null || Storage.DocMainList == null || Storage.DocMainList.Count == 0)
                return null;
            return Storage.DocMainList.First();
        }

        /// <summary>
        /// 按文档编号搜寻文档
        /// </summary>
        /// <param name="docId"></param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public Document SelectDoc(int docId)
        {
            lock(this)
            {
                try
                {
                    Document tmpDoc = new Document();

                    tmpDoc.Id = docId;
                    // The probe Document carries only the Id to search DocMainList by; a negative
                    // result means the id is absent.
                    int index = BinarySearchHelper.Search(Storage.DocMainList.InnerList, tmpDoc);

                    if(index < 0)
                        return null;

                    var ret = Storage.DocMainList.Single(index);

                    return ret;
                }
                catch (Exception)
                {

                    // Any exception during the lookup is reported as null, the same as an absent
                    // id.
                    return null;
                }
            }
        }

        /// <summary>
        /// 按文档编号搜寻文档
        /// </summary>
        /// <param name="docIds"></param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<Document> SelectDoc(int[] docIds)
        {
            List<Document> docs = new List<Document>();

            // Absent ids add null entries, so the result keeps one slot per requested id, in
            // request order.
            foreach(int docId in docIds)
                docs.Add(SelectDoc(docId));

            return docs;
        }

        /// <summary>
        /// 搜索关键词（关键词编号从0开始）
        /// </summary>
        /// <param name="index"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<string> SelectKeyword(int index, int length)
        {
            lock(this)
            {
                // Pages the sorted keyword list: index 10 and length 5 return entries 10 to 14,
                // and fewer near the end.
                return Storage.OrderedKeyList.InnerList.Skip(index).Take(length).ToList();
            }
        }

        /// <summary>
        /// 选择以某前缀（正序）开始的所有关键词
        /// 时间复杂度=3(logn+m), 空间复杂度=m
        /// </summary>
        /// <param name="prefix">前缀</param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<string> SelectPrefixKeyword(string prefix)
        {
            lock(this)
            {
                // The scan starts at the position GetItemIndex gives for the prefix in the sorted
                // list.
                int index = BinarySearchHelper.GetItemIndex(Storage.OrderedKeyList.InnerList, prefix);

                List<string> keywords = new List<string>();

                for(int i = index; i < Storage.OrderedKeyList.InnerList.Count; i++)
                {
                    // The scan stops at the first keyword without the prefix, compared
                    // case-insensitively in the current culture; e.g. prefix 'ab' over aa, ab,
                    // abc, b yields ab and abc.
                    if(Storage.OrderedKeyList.InnerList[i].StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
                        keywords.Add(Storage.OrderedKeyList.InnerList[i]);
                    else
                        break;
                }

                return keywords.Distinct().ToList();//对未排序的关键词列表keywords查重，效能更高
            }
        }

        /// <summary>
        /// 选择以某后缀（倒序）开始的所有关键词
        /// O(logn+m)
        /// 时间复杂度=3(logn+m), 空间复杂度=m
        /// </summary>
        /// <param name="postfix">后缀</param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<string> SelectPostfixKeyword(string postfix)
        {
            lock(this)
            {
                //时间复杂度 logn + m
                //空间复杂度 m
                postfix = StringHelper.ReverseString(postfix);

                // Reversing turns a suffix search into a prefix search over InvertedKeyList, which
                // stores each keyword reversed: 'ing' becomes 'gni' and matches 'gnikrow'.
                int index = BinarySearchHelper.GetItemIndex(Storage.InvertedKeyList.InnerList, postfix);

                //time:n
                List<string> keywords = new List<string>();

                for(int i = index; i < Storage.InvertedKeyList.InnerList.Count; i++)
                {
                    // Matches are reversed back before they are returned, so 'gnikrow' is reported
                    // as 'working'.
                    if(Storage.InvertedKeyList.InnerList[i].StartsWith(postfix, StringComparison.CurrentCultureIgnoreCase))
                        keywords.Add(StringHelper.ReverseString(Storage.InvertedKeyList.InnerList[i]));
                    else
                        break;
                }

                return keywords.Distinct().ToList();//对未排序的关键词列表keywords查重，效能更高
            }
        }

        /// <summary>
        /// 选择一个正则表达式能够匹配到的所有关键词
        /// 时间复杂度=3m, 空间复杂度=m
        /// </summary>
        /// <param name="pattern">正则表达式</param>
        /// <param name="options">匹配选项</param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<string> SelectRegexKeyword(string pattern, RegexOptions options)
        {
            lock(this)
            {
                // The one-second match timeout makes a slow pattern throw
                // RegexMatchTimeoutException instead of running on.
                Regex regex = new Regex(pattern, options, TimeSpan.FromSeconds(1));

                //time:n*m
                //space:m
                List<string> keywords = new List<string>();

                foreach(string value in Storage.OrderedKeyList.InnerList)
                {
                    Match match = regex.Match(value);
                    //最大匹配
                    while(match.Success)
                    {
                        // A keyword is kept only if its first match covers all of it: pattern 'ab'
                        // keeps 'ab' but not 'abc', whose first match is just 'ab'. Both breaks
                        // end the loop after one pass, so later matches are never tried.
                        if(match.Value == value)
                        {
                            keywords.Add(value);
                            break; //不使用Break，而采用Foreach方式，可以找到该字符串的下一个匹配项    
                        }

                        break;//不使用Break，而采用Foreach方式，可以找到该字符串的下一个匹配项
                    }
                }

                return keywords.Distinct().ToList();//对未排序的关键词列表keywords查重，效能更高
            }
        }

        /// <summary>
        /// 选择一个正则表达式能够匹配到的所有关键词
        /// </summary>
        /// <param name="pattern">正则表达式</param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<string> SelectRegexKeyword(string pattern)
        {
            // The default options make matching case-insensitive and compile the regex.
            return SelectRegexKeyword(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        /// <summary>
        /// 关键词通配符检索（Wildcard）
        /// 时间复杂度=3m, 空间复杂度=m
        /// </summary>
        /// <param name="wildcard">通配符表达式</param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<string> SelectWildcardKeyword(string wildcard)
        {
            lock(this)
            {
                //time:n
                //space:m
                List<string> keywords = new List<string>();

                string value;

                // * stands for any run of characters and ? for one, over the whole keyword.
                Regex regex = new Regex("^" + Regex.Escape(wildcard).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);

                // Every keyword is tested, with no binary search: e.g. 'te?t*' becomes ^te.t.*$,
                // which matches 'test' and 'textbook' but not 'tet'.
                foreach(string keyword in Storage.OrderedKeyList.InnerList)
                {
                    value = keyword;

                    if(regex.IsMatch(value))
                        keywords.Add(value);
                }

                return keywords.Distinct().ToList();//对未排序的关键词列表keywords查重，效能更高
            }
        }

        /// <summary>
        /// 按字段和关键词搜寻所有索引（无截断）
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<IndexDocInfo> SelectIndex(string fieldName, string keyword)
        {
            IFieldIndex fieldIndex = Storage.FieldIndexCollection.OpenOrCreate(fieldName);

            // An absent keyword gets no entry here, so that Add still lists it as new.
            if(!fieldIndex.ContainsKey(keyword))
                return new List<IndexDocInfo>();

            // Taking from 0 with int.MaxValue returns every IndexDocInfo of the keyword, one per
            // document holding it.
            return fieldIndex.OpenOrCreate(keyword).Take(0, int.MaxValue).ToList();
        }

        /// <summary>
        /// 按字段和关键词搜寻指定数量的索引
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="keyword"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<IndexDocInfo> SelectIndex(string fieldName, string keyword, int length)
        {
            IFieldIndex fieldIndex = Storage.FieldIndexCollection.OpenOrCreate(fieldName);

            // length caps how many entries are taken from the start of the posting list.
            if(fieldIndex.ContainsKey(keyword))
                return fieldIndex.OpenOrCreate(keyword).Take(0, length).ToList();

            return new List<IndexDocInfo>();
        }

        /// <summary>
        /// 取得某个关键词的索引数量
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public int SelectIndexCount(string fieldName, string keyword)
        {
            lock(this)
            {
                IFieldIndex fieldIndex = Storage.FieldIndexCollection.OpenOrCreate(fieldName);

                // A missing keyword counts 0; ContainsKey is checked first so that no empty entry
                // is opened for it.
                return fieldIndex.ContainsKey(keyword) ? fieldIndex.OpenOrCreate(keyword).Count : 0;
            }
        }

        #endregion

        #region Sequence API

        /// <summary>
        /// 最大值离散化关系树
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public object SelectSequenceMax(string fieldName)
        {
            lock(this)
            {
                IFieldSeq fieldSequence = Storage.FieldSeqCollection.OpenOrCreate(fieldName);

                if(fieldSequence.Count == 0)
                    return null;

                // The sort list is ordered ascending, so its last entry holds the largest value;
                // an empty field gives null.
                SeqDocInfo info = fieldSequence.Single(fieldSequence.Count - 1);

                return info.Value;
            }
        }

        /// <summary>
        /// 最小值离散化关系树
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public object SelectSequenceMin(string fieldName)
        {
            lock(this)
            {
                IFieldSeq fieldSequence = Storage.FieldSeqCollection.OpenOrCreate(fieldName);

                if(fieldSequence.Count == 0)
                    return null;

                // The first entry holds the smallest value.
                SeqDocInfo info = fieldSequence.Single(0);

                return info.Value;
            }
        }

        /// <summary>
        /// 选择等值的文档编号
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<SeqDocInfo> SelectSequence(string fieldName, object value)
        {
            lock(this)
            {
                IFieldSeq fieldSeq = Storage.FieldSeqCollection.OpenOrCreate(fieldName);

                if(fieldSeq != null)
                {
                    List<SeqDocInfo> docs = new List<SeqDocInfo>();

                    SeqDocInfo info = new SeqDocInfo(value);

                    // GetItemIndexRange yields a start and an end index, both inclusive in the
                    // scan below; the Equals check filters that range down to entries whose stored
                    // value equals the request.
                    int[] indexRange = BinarySearchHelper.GetItemIndexRange(fieldSeq.InnerList, info);

                    int index = indexRange[0];

                    while(index <= indexRange[1])
                    {
                        if(fieldSeq.Single(index).Value.Equals(value))
                            docs.Add(fieldSeq.Single(index));

                        index++;
                    }

                    return docs;
                }
                else
                    return new List<SeqDocInfo>();
            }
        }

        /// <summary>
        /// 选择区间内的文档编号
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <param name="length"></param>
        /// <returns></returns>
        public List<SeqDocInfo> SelectSequence(string fieldName, object min, object max, int length)
        {
            //默认asc=true
            return SelectSequence(fieldName, min, max, true, length);
        }

        /// <summary>
        /// 选择区间内的文档编号
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <returns></returns>
        public List<SeqDocInfo> SelectSequence(string fieldName, object min, object max)
        {
            //默认asc=true
            return SelectSequence(fieldName, min, max, true);
        }

        /// <summary>
        /// 选择区间内的文档编号（不限数量）
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <param name="asc">是否正序</param>
        /// <returns></returns>
        public List<SeqDocInfo> SelectSequence(string fieldName, object min, object max, bool asc)
        {
            // int.MaxValue as length means there is no cap on the number of entries.
            return SelectSequence(fieldName, min, max, asc, int.MaxValue);
        }

        /// <summary>
        /// 选择区间内的文档编号
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <param name="asc">是否正序</param>
        /// <param name="length">指定选中记录的数量</param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<SeqDocInfo> SelectSequence(string fieldName, object min, object max, bool asc, int length)
        {
            lock(this)
            {
                IFieldSeq fieldSeq = Storage.FieldSeqCollection.OpenOrCreate(fieldName);

                if(fieldSeq != null)
                {
                    SeqDocInfo minInfo = new SeqDocInfo(min);

                    SeqDocInfo maxInfo = new SeqDocInfo(max);

                    // minIndex is the start of the range for min and maxIndex the end of the range
                    // for max, so the slice between them covers values from min through max.
                    int minIndex = BinarySearchHelper.GetItemIndexRange(fieldSeq.InnerList, minInfo)[0];

                    int maxIndex = BinarySearchHelper.GetItemIndexRange(fieldSeq.InnerList, maxInfo)[1];

                    List<SeqDocInfo> docs = new List<SeqDocInfo>();

                    // A maxIndex below minIndex gives an empty result; equal indices fall to the
                    // loop below.
                    if(maxIndex <= minIndex)
                    {
                        //区间重合时取出所有与最小值相等的记录
                        if(maxIndex == minIndex)
                        {
                            int index = maxIndex;

                            // From the shared index, collect the run of entries that compare equal
                            // to min, stopping at the first that differs or at the list end.
                            while(index < fieldSeq.Count)
                            {
                                SeqDocInfo info = fieldSeq.Single(index);

                                if(info.CompareTo(minInfo) == 0)
                                    docs.Add(info);
                                else
                                    break;

                                index++;
                            }
                        }
                    }
                    else if(asc == true)
                    {
                        // The ascending walk goes up from minIndex and stops at maxIndex, at the
                        // list end or after length entries: range 3..7 with length 2 gives entries
                        // 3 and 4.
                        int index = minIndex;

                        while(index <= maxIndex && index < fieldSeq.Count)
                        {
                            if(docs.Count < length)
                                docs.Add(fieldSeq.Single(index));
                            else
                                break;

                            index++;
                        }
                    }
                    else//描述性排序
                    {
                        // The descending walk goes down from maxIndex: the same range with length
                        // 2 gives entries 7 and 6.
                        int index = maxIndex;

                        while(index >= minIndex && index >= 0)
                        {
                            if(docs.Count < length)
                                docs.Add(fieldSeq.Single(index));
                            else
                                break;

                            index--;
                        }
                    }

                    return docs;

                }
                else
                    return new List<SeqDocInfo>();
            }
        }

        /// <summary>
        /// 批量取得正序列
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public List<SeqDocInfo> SelectSequence(string fieldName, params int[] docIds)
        {
            lock(this)
            {
                List<SeqDocInfo> docs = new List<SeqDocInfo>();

                // Each id is looked up through the reversed index; a C# lock is re-entrant, so the
                // nested call on the same thread does not block.
                foreach(int docId in docIds)
                    docs.Add(SelectSequence(fieldName, docId));

                return docs;
            }
        }

        /// <summary>
        /// 取得某篇文档的排序数据
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="docId"></param>
        /// <returns></returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public SeqDocInfo SelectSequence(string fieldName, int docId)
        {
            lock(this)
            {
                // The reversed index turns docId into the entry's position in the ordered list,
                // and that entry is then read; this relies on Add having kept the positions
                // current after each insert.
                return Storage.FieldSeqCollection.OpenOrCreate(fieldName).Single(Storage.FieldSeqReversedIndexCollection.OpenOrCreate(fieldName).Single(docId));
            }
        }

        #endregion

        #region Closeable API

        #region IMappable Members

        public Document SelectDoc(int docId, IFormatter formatter)
        {
            // Delegates to the plain id lookup, so the result and its null rules match
            // SelectDoc(int).
            return SelectDoc(docId);
        }

        public List<Document> SelectDoc(int[] docIds, IFormatter formatter)
        {
            return SelectDoc(docIds);
        }
        #endregion

        #region IClosealbe

        /// <summary>
        /// 根据既定的路径打开一个索引
        /// </summary>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public void OpenOrCreate()
        {
            // Loads the stored index, or creates it, through Storage, which every other member
            // reads.
            Storage.OpenOrCreate();
        }

        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public void Close()
        {
            // Close persists the index through Storage.Save; nothing here releases Storage.
            Storage.Save();
        }
        #endregion
        #endregion

        #region Casting API

        /// <summary>
        /// 取得IQueriable的引用
        /// </summary>
        /// <returns></returns>
        public IQueriable AsQueriable()
        {
            // Returns this same instance rather than a wrapper, so both views share all state and
            // the one lock.
            return this;
        }

        /// <summary>
        /// 取得IIndexable的引用
        /// </summary>
        /// <returns></returns>
        public IIndexable AsIndexable()
        {
            return this;
        }
        #endregion

    }
}
