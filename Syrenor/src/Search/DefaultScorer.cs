/*
 * Raises the scores of hits in place. A plain query scores by how many positions a document hit. A
 * Boolean query of two non-Boolean parts rewards different terms that hit next to each other in
 * one field, and nested Boolean queries leave scores unchanged.
 */
using System;
using System.Collections.Generic;
using Syrenor.Index;
using Syrenor.Search.Caches;

namespace Syrenor.Search
{    
    /// <summary>
    /// 默认评分器
    /// </summary>
    [Serializable]
    internal class DefaultScorer : IHitsScorer
    {
        /// <summary>
        /// 连续序列额外评分
        /// </summary>
        public float AwardScore { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public DefaultScorer()
        {
            // Each adjacent pair of different terms adds this amount, so two such pairs in one
            // document add 6.
            AwardScore = 3f;
        }

        /// <summary>
        /// 为命中记录集评分
        /// </summary>
        /// <param name="hits">命中记录集合</param>
        /// <param name="query">检索元素</param>
        public void Score(Hits hits, Query query)
        {
            if (!(query is BooleanQuery))
            {
                //按命中位置数量评分
                foreach (HitDoc hitDoc in hits.HitDocs)
                {
                    // The +1 keeps a document with no positions at zero; with 9 positions and both
                    // boosts at 1 the score rises by log10(10) = 1.
                    hitDoc.Score += (float)Math.Log10(hitDoc.Positions.Count + 1) * query.Boost * hitDoc.Boost;
                }

                return;
            }

            BooleanQuery booleanQuery = query as BooleanQuery;

            if (booleanQuery.A is BooleanQuery)
                return;

            if (booleanQuery.B is BooleanQuery)
                return;

            //为位置连续的命中记录加分
            foreach (HitDoc hitDoc in hits.HitDocs)
            {
                //统计命中记录中每个字段的命中位置(不是命中次数)
                Dictionary<int, Position> positions = new Dictionary<int, Position>();

                foreach (Position position in hitDoc.Positions)
                {
                    // Only the last seen position per field is kept, and each new position is
                    // compared with it in the order the positions are listed.
                    if (!positions.ContainsKey(position.FieldIndex))
                    {
                        positions.Add(position.FieldIndex, position);
                        continue;
                    }

                    // A repeat of the same term moves the marker forward without an award.
                    if (positions[position.FieldIndex].HitsCode == position.HitsCode)
                    {
                        positions[position.FieldIndex] = position;
                        continue;
                    }

                    // Different terms at offsets 4 and 5 of one field earn AwardScore.
                    if (positions[position.FieldIndex].Offset + 1 == position.Offset)
                    {
                        hitDoc.Score += AwardScore;
                    }

                    positions[position.FieldIndex] = position;
                }
            }
        }

        /// <summary>
        /// 和可相等
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>是否可相等</returns>
        public override bool Equals(object obj)
        {
            return true;
        }

        /// <summary>
        /// 哈希值
        /// </summary>
        /// <returns>对象的哈希值</returns>
        public override int GetHashCode()
        {
            // The string is constant, so every instance has the same hash.
            string str = string.Format("ZENDAREL.SEARCH.DEFAULTSCORER");
            return str.GetHashCode();
        }
    }
}
