using System;

namespace Syrenor.Search
{
    /// <summary>
    /// 通配符查询,可以实现索引库字段的中模糊匹配查询
    /// </summary>
    [Serializable]
    internal class WildcardQuery:Query
    {
        private Term _term;

        /// <summary>
        /// 构造方法，指定查询词元
        /// </summary>
        /// <param name="term">词元</param>
        public WildcardQuery(Term term)
            : this(term, 1f) { }

        /// <summary>
        /// 构造方法，指定查询词元和boost权重
        /// </summary>
        /// <param name="term">词元</param>
        /// <param name="boost">boost权重</param>
        public WildcardQuery(Term term, float boost)
             :base(boost) { _term = term; }

        /// <summary>
        /// 查询词元
        /// </summary>
        public Term QueryTerm
        {
            get { return _term; }
        }

        /// <summary>
        /// 克隆查询
        /// </summary>
        /// <returns>查询副本</returns>
        internal override Query Clone()
        {
            // The copy shares the same Term instance and keeps the Boost.
            return new WildcardQuery(_term, this.Boost);
        }

        /// <summary>
        /// 重写比较方法
        /// </summary>
        /// <param name="obj">要比较的对象</param>
        /// <returns>二者相等的返回真</returns>
        public override bool Equals(object obj)
        {
            // Only the term is compared, so two queries that differ only in Boost are equal.
            // GetHashCode also ignores Boost, which keeps the two consistent.
            if (obj is WildcardQuery)
            {
                return _term.Equals((obj as WildcardQuery)._term);
            }
            else
                return false;
        }

        /// <summary>
        /// 重写散列Hash计算函数
        /// </summary>
        /// <returns>整数散列Hash值</returns>
        public override int GetHashCode()
        {
            // A type tag is mixed in so that this query's hash tends to differ from other query
            // types built on the same term.
            string s = string.Format("ZENDAREL.SEARCH.WILDCARDQUERY_{0}", _term.GetHashCode());
            return s.GetHashCode();
        }

        /// <summary>
        /// 重写整体说明函数
        /// </summary>
        /// <returns>整体说明</returns>
        public override string ToString()
        {
            return string.Format("{0} WILDCARD {1}", _term.FieldName, _term.Value);
        }
    }
}
