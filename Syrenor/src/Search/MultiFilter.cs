using System;
using Syrenor.Documents;

namespace Syrenor.Search
{        
    /// <summary>
    /// 多级联合过滤器
    /// </summary>
    [Serializable]
    internal class MultiFilter : IHitsFilter
    {
        private IHitsFilter[] _filters;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="filters">过滤器数组</param>
        public MultiFilter(params IHitsFilter[] filters)
        {
            // The array is kept as passed, not copied, so the caller's later edits to it change
            // this filter.
            _filters = filters;
        }

        /// <summary>
        /// 过滤命中记录集
        /// </summary>        
        /// <param name="hits">命中记录集合</param>
        public void Filter(Hits hits)
        {
            // Filters run in array order, each seeing the hits left by the one before.
            foreach (IHitsFilter filter in _filters)
            {
                filter.Filter(hits);
            }
        }

        /// <summary>
        /// 和可相等
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>是否可相等</returns>
        public override bool Equals(object obj)
        {
            MultiFilter f = obj as MultiFilter;

            if (f == null || f._filters.Length != _filters.Length)
                return false;

            // Equality is checked position by position, so order matters.
            for (int i = 0; i < f._filters.Length; i++)
            {
                if (!_filters[i].Equals(f._filters[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// 哈希值
        /// </summary>
        /// <returns>对象的哈希值</returns>
        public override int GetHashCode()
        {
            // The last hash is added after the loop, when there is one.
            string str = "ZENDAREL.SEARCH.MULTIFILTER_";
            for (int i = 0; i < _filters.Length - 1; i++)
                str += _filters[i].GetHashCode();

            if (_filters.Length > 0)
                str += _filters[_filters.Length - 1].GetHashCode();
            return str.GetHashCode();
        }
    }   
}
