/*
 * Orders hits in place by the value of one field, ascending or descending, and breaks ties by
 * document id in the same direction. Each comparison takes the value from a SortableHitDoc that
 * already carries the named field. Otherwise it asks the searcher for the field and then for the
 * whole document, so a sort can issue many searcher lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Syrenor.Documents;
using Syrenor.Index;

namespace Syrenor.Search
{
    /// <summary>
    /// 按字段排序的排序器
    /// </summary>
    [Serializable]
    internal class FieldSorter : IHitsSorter,IComparer<HitDoc>
    {
        private bool _asc;
        private string _fieldname;
        /// <summary>
        /// Used only for field lookups during comparison; it takes no part in Equals or
        /// GetHashCode.
        /// </summary>
        private ISearcher m_Searcher;

        /// <summary>
        /// 按比较器排序
        /// </summary>
        /// <param name="fieldname">内容字段名</param>        
        /// <param name="ascending">升序为True，降序为False</param>
        /// <param name="searcher">检索器</param>
        public FieldSorter(string fieldname, bool ascending, ISearcher searcher)
        {
            _fieldname = fieldname;
            _asc = ascending;
            m_Searcher = searcher;
        }

        /// <summary>
        /// 对命中记录集进行排序
        /// </summary>        
        /// <param name="hits">命中记录集合</param>
        public void Sort(Hits hits)
        {
            hits.HitDocs.Sort(this);
        }

        public int Compare(HitDoc x, HitDoc y)
        {            
            object fieldVal1 = null;
            object fieldVal2 = null;

            //获取文档对应字段值
            if (x is SortableHitDoc && ((SortableHitDoc)x).FieldName.Equals(_fieldname))                
                fieldVal1 = ((SortableHitDoc)x).FieldValue;

            if (y is SortableHitDoc && ((SortableHitDoc)y).FieldName.Equals(_fieldname))
                fieldVal2 = ((SortableHitDoc)y).FieldValue;

            if (fieldVal1 == null)
            {
                // The field lookup comes first, then the field of the whole document; a document
                // without the field gives null.
                Field field1 = m_Searcher.SelectField(x, _fieldname);
                if (field1 != null)
                    fieldVal1 = field1.Value;
                else
                    fieldVal1 = m_Searcher.SelectDoc(x).GetField(_fieldname)?.Value;
            }

            if (fieldVal2 == null)
            {
                Field field2 = m_Searcher.SelectField(y, _fieldname);
                if (field2 != null)
                    fieldVal2 = field2.Value;
                else
                    fieldVal2 = m_Searcher.SelectDoc(y).GetField(_fieldname)?.Value;
            }
            
            //升序还是降序
            if (_asc)
            {
                // System.Collections.Comparer orders null before any value and compares strings by
                // the current culture, so text order can differ between cultures; values that
                // cannot be compared with each other make it throw.
                int result = new Comparer(System.Globalization.CultureInfo.CurrentCulture).Compare(fieldVal1, fieldVal2);

                // Equal values fall back to DocId, so the order is total: with equal values, ids 3
                // and 7 sort as 3 then 7.
                if (result != 0)
                    return result;

                else
                    return x.DocId.CompareTo(y.DocId); ;
            }
            else
            {
                // For descending the arguments are swapped and the id tie-break is reversed too,
                // giving 7 before 3.
                int result = new Comparer(System.Globalization.CultureInfo.CurrentCulture).Compare(fieldVal2, fieldVal1);

                if (result != 0)
                    return result;
                else
                    return y.DocId.CompareTo(x.DocId);
            }                   
        }

        /// <summary>
        /// 和可相等
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>是否可相等</returns>
        public override bool Equals(object obj)
        {            
            FieldSorter comparer = obj as FieldSorter;
            // Null or another type is not equal; otherwise non-short-circuit & evaluates both
            // parts, and only direction and field name take part, not the searcher.
            return comparer != null && _asc.Equals(comparer._asc) & _fieldname.Equals(comparer._fieldname);
        }

        /// <summary>
        /// 哈希值
        /// </summary>
        /// <returns>对象的哈希值</returns>
        public override int GetHashCode()
        {
            // Like Equals, this uses only direction and field name, so sorters over different
            // searchers hash alike.
            string str = string.Format("ZENDAREL.SEARCH.FIELDSRTER_{0}_{1}", _asc, _fieldname.GetHashCode());
            return str.GetHashCode();
        }

        
    }
}
