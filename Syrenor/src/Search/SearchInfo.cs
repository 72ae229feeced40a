/*
 * Bundles the five arguments of a search into one value with equality and hashing, so equal
 * searches can be recognized. Equals compares query, scorer, filter and sorter by their own
 * Equals, where a null equals only a null, and then the result count. GetHashCode builds a string
 * from the same parts' hashes, so it agrees with Equals as long as each part's hash agrees with
 * its own Equals.
 */
using System;
using Syrenor.Index;
using Syrenor.Search.Caches;

namespace Syrenor.Search
{    
    /// <summary>
    /// 检索条件描述类
    /// </summary>
    internal class SearchInfo
    {
        private Query _query;
        private IHitsScorer _scorer;
        private IHitsFilter _filter;
        private IHitsSorter _sorter;
        /// <summary>
        /// Every field is settable; changing one after the object is used as a key changes its
        /// hash, and the entry would then not be found.
        /// </summary>
        private int _resultCount;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="query">检索执行器</param>
        /// <param name="scorer">评分器</param>
        /// <param name="filter">过滤器</param>
        /// <param name="sorter">排序器</param>
        /// <param name="resultCount">返回文档数量上限数</param>
        public SearchInfo(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
        {
            _query = query;
            _scorer = scorer;
            _filter = filter;
            _sorter = sorter;
            _resultCount = resultCount;
        }

        /// <summary>
        /// 检索执行器
        /// </summary>
        public Query Query
        {
            get { return _query; }
            set { _query = value; }
        }

        /// <summary>
        /// 评分器
        /// </summary>
        public IHitsScorer Scorer
        {
            get { return _scorer; }
            set { _scorer = value; }
        }

        /// <summary>
        /// 过滤器
        /// </summary>
        public IHitsFilter Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        /// <summary>
        /// 排序器
        /// </summary>
        public IHitsSorter Sorter
        {
            get { return _sorter; }
            set { _sorter = value; }
        }

        /// <summary>
        /// 返回文档数量上限
        /// </summary>
        public int ResultCount
        {
            get { return _resultCount; }
            set { _resultCount = value; }
        }
        
        /// <summary>
        /// 和可相等
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>是否可相等</returns>
        public override bool Equals(object obj)
        {
            if(obj is SearchInfo)
            {
                SearchInfo info = (SearchInfo)obj;

                // A null query matches only a null query; otherwise the other query must be
                // non-null and Equals must agree, and the same pattern repeats for the other three
                // parts.
                bool queryEquals = this.Query == null ? info.Query == null : info.Query != null && Query.Equals(info.Query);

                return queryEquals && 
                (Scorer == null ? info.Scorer == null : info.Scorer != null && Scorer.Equals(info.Scorer)) && 
                (Filter == null ? info.Filter == null : info.Filter != null && Filter.Equals(info.Filter)) && 
                (Sorter == null ? info.Sorter == null : info.Sorter != null && Sorter.Equals(info.Sorter)) && 
                ResultCount == info.ResultCount;
            }

            // Any object that is not a SearchInfo, including null, is unequal.
            return false;
        }
        
        /// <summary>
        /// 哈希值
        /// </summary>
        /// <returns>对象的哈希值</returns>
        public override int GetHashCode()
        {
            // A missing part writes NULL in its slot instead of a number, so null and non-null
            // parts give different strings.
            string key = string.Format("ZENDAREL.SEARCH.SEARCHINFO_{0}_{1}_{2}_{3}_{4}", 
            _query == null ? "NULL" : _query.GetHashCode().ToString(),
            _scorer == null ? "NULL" : _scorer.GetHashCode().ToString(),
            _filter == null ? "NULL" : _filter.GetHashCode().ToString(),
            _sorter == null ? "NULL" : _sorter.GetHashCode().ToString(), 
            _resultCount.GetHashCode());

            return key.GetHashCode();
        }
    }    
}
