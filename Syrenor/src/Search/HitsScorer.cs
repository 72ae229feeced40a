using System;
using Syrenor.Index;

namespace Syrenor.Search
{    
    /// <summary>
    /// 评分器合集
    /// </summary>
    [Serializable]
    internal class MultiScorer : IHitsScorer
    {
        /// <summary>
        /// Scorers are kept in the given order.
        /// </summary>
        private IHitsScorer[] m_Scorers;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="scorers">评分器数组</param>
        public MultiScorer(params IHitsScorer[] scorers)
        {
            m_Scorers = scorers;
        }

        /// <summary>
        /// 为命中记录集评分
        /// </summary>
        /// <param name="hits">命中记录集合</param>
        /// <param name="query">检索元素</param>
        public void Score(Hits hits, Query query)
        {
            // Each scorer adds to the scores left by the one before, so the totals add up; an
            // empty array leaves the scores unchanged.
            foreach (IHitsScorer scorer in m_Scorers)
            {
                scorer.Score(hits, query);
            }
        }
    }
    
    /// <summary>
    /// 检索条件
    /// </summary>
    [Serializable]
    internal sealed class Term
    {
        /// <summary>
        /// Both parts are read-only after construction, which keeps the hash stable while a term
        /// sits in a hashed collection.
        /// </summary>
        private string _fieldname;
        private object _value;

        /// <summary>
        /// 字段名
        /// </summary>
        public string FieldName
        {
            get { return _fieldname; }
        }

        /// <summary>
        /// 值
        /// </summary>
        public object Value
        {
            get { return _value; }
        }        

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="fieldname">字段名</param>
        /// <param name="value">值</param>
        public Term(string fieldname, object value)
        {
            _fieldname = fieldname;
            _value = value;
        }
        
        /// <summary>
        /// 和可相等
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>是否可相等</returns>
        public override bool Equals(object obj)
        {            
            Term term = obj as Term;            
            // Null or another type is not equal; otherwise non-short-circuit & compares both name
            // and value, and the value uses its own Equals.
            return term != null && FieldName.Equals(term.FieldName) & Value.Equals(term.Value);
        }

        /// <summary>
        /// 哈希值
        /// </summary>
        /// <returns>对象的哈希值</returns>
        public override int GetHashCode()
        {
            // The hash uses the value's ToString, so values that compare equal must also print the
            // same.
            string str = string.Format("ZENDAREL.SEARCH.TERM_{0}_{1}", FieldName, Value.ToString());
            return str.GetHashCode();
        }
    }    
}
