/*
 * Wraps the base index searcher with three caches: whole search results keyed by a hash of the
 * search arguments, whole documents keyed by id, and single fields keyed by a hash of id and field
 * name. Each call takes the lock on the instance and looks in the matching cache. Only on a miss
 * does it call the base method, and then it stores what came back. Field lookups check the
 * document cache before the field cache, and both document lookups share one document cache. All
 * three cachers must be assigned through their properties before any call, since the fields start
 * null and are used without checks.
 */
using System;
using System.Collections.Specialized;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using Syrenor.Documents;
using Syrenor.Helpers;
using Syrenor.Index;
using Syrenor.Search.Caches;

namespace Syrenor.Search
{
    /// <summary>
    /// 带缓存的检索器
    /// </summary>
    [ServiceBehavior(Namespace = "http://engine.example/zendarel/Search")]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [JavascriptCallbackBehavior(UrlParameterName = "callback")]
    internal class CacheSearcher : IndexSearcher
    {
        /// <summary>
        /// Holds hits by the MD5 of the formatted search arguments, shared by every Search call on
        /// this instance.
        /// </summary>
        private ICacher<string, Hits> _queryCacher;
        /// <summary>
        /// Holds whole documents by id; both SelectDoc overloads fill it and SelectField reads it
        /// first.
        /// </summary>
        private ICacher<int, Document> _docCacher;
        /// <summary>
        /// Holds single fields by the MD5 of the id and field name joined with an underscore; only
        /// SelectField uses it.
        /// </summary>
        private ICacher<string, Field> _fieldCacher;

        /// <summary>
        /// 检索结果缓存
        /// </summary>
        public ICacher<string, Hits> QueryCacher
        {
            get { return _queryCacher; }
            set { _queryCacher = value; }
        }

        /// <summary>
        /// 文档缓存
        /// </summary>
        public ICacher<int, Document> DocCacher
        {
            get { return _docCacher; }
            set { _docCacher = value; }
        }

        /// <summary>
        /// 字段缓存
        /// </summary>
        public ICacher<string, Field> FieldCacher
        {
            get { return _fieldCacher; }
            set { _fieldCacher = value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="indexer">可检索的索引</param>
        public CacheSearcher(IQueriable indexer)
            : base(indexer)
        {
        }

        /// <summary>
        /// 执行检索，优先从缓存中读取结果
        /// </summary>
        /// <param name="query">检索执行器</param>
        /// <param name="scorer">评分器</param>
        /// <param name="filter">过滤器</param>
        /// <param name="sorter">排序器</param>
        /// <param name="resultCount">返回文档数量上限数</param>
        /// <returns>命中记录集合</returns>
        public override Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
        {
            lock (this)
            {
                // The key depends on the ToString text of each argument, so arguments that print
                // alike share one entry, while resultCount 10 and 100 give different keys.
                string key = string.Format("{0}_{1}_{2}_{3}_{4}", query, scorer, filter, sorter, resultCount);
                key = Md5Helper.GetMd5String(key);

                Hits hits = QueryCacher.Get(key);
                if (hits == null)
                {
                    // On a miss the base search runs and its hits are stored, so the next
                    // identical call returns that same Hits object.
                    hits = base.Search(query, scorer, filter, sorter, resultCount);
                    QueryCacher.Add(key, hits);
                }

                return hits;
            }
        }

        /// <summary>
        /// 获取文档，仅保留指定字段的值
        /// </summary>
        /// <param name="docId">文档编号</param>
        /// <param name="fieldnames">字段名</param>
        /// <returns>文档</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public override Document SelectDoc(int docId, params string[] fieldnames)
        {
            HybridDictionary names = new HybridDictionary();

            // Each requested name is stored once, so a name passed twice counts once.
            foreach (string fieldname in fieldnames)
            {
                if (!names.Contains(fieldname))
                    names.Add(fieldname, null);
            }

            lock (this)
            {
                Document doc = null;

                lock (this)
                {
                    doc = DocCacher.Get(docId);
                    if (doc == null)
                    {
                        doc = base.SelectDoc(docId);
                        // The whole document is loaded and cached, so later calls for the same id
                        // find every field they ask for.
                        DocCacher.Add(docId, doc);
                    }
                }

                // The result keeps every field of the document in order, but only requested ones
                // carry values: for fields title, body and date with only "title" asked, body and
                // date come back null, and an empty name list nulls them all.
                Document result = new Document();

                foreach (Field field in doc.Fields)
                {
                    if (names.Contains(field.Name))
                        result.Fields.Add(doc.GetField(field.Name));
                    else
                        result.Fields.Add(new Field(field.Name, null));
                }

                return result;
            }
        }

        /// <summary>
        /// 获取文档
        /// </summary>
        /// <param name="docId">文档编号</param>
        /// <returns>文档</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public override Document SelectDoc(int docId)
        {
            lock (this)
            {
                Document doc = DocCacher.Get(docId);
                if (doc == null)
                {
                    doc = base.SelectDoc(docId);
                    DocCacher.Add(docId, doc);
                }

                return doc;
            }
        }

        /// <summary>
        /// 获取文档的字段
        /// </summary>
        /// <param name="docId">文档编号</param>
        /// <param name="fieldname">字段名</param>
        /// <returns>字段</returns>
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        public override Field SelectField(int docId, string fieldname)
        {
            lock (this)
            {
                string key = string.Format("{0}_{1}", docId, fieldname);
                key = Md5Helper.GetMd5String(key);

                // When the whole document is already cached, the field comes from it and the field
                // cache is neither read nor filled.
                Document doc = DocCacher.Get(docId);
                if (doc != null)
                    return doc.GetField(fieldname);

                Field field = FieldCacher.Get(key);
                if (field == null)
                {
                    field = base.SelectField(docId, fieldname);
                    FieldCacher.Add(key, field);
                }

                return field;
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            lock (this)
            {
                // The caches are released before the base searcher, under the same lock as the
                // lookups.
                QueryCacher.Dispose();
                DocCacher.Dispose();
                FieldCacher.Dispose();
                base.Dispose();
            }
        }
    }
}
