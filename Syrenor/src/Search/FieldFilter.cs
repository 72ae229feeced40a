/*
 * Removes from a Hits result every document whose value for one named field lies outside an
 * inclusive [min, max] range, comparing with a culture-aware System.Collections.Comparer. The
 * filter edits the Hits list in place while it scans it. Its Equals and GetHashCode treat two
 * filters with the same field, bounds and cache flag as the same.
 */
using Syrenor.Documents;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;

namespace Syrenor.Search
{
    /// <summary>
    /// 字段范围过滤器，过滤掉字段值不在指定范围内的结果
    /// </summary>
    [Serializable]
    internal class FieldFilter:IHitsFilter
    {
       private string _fieldname;
       private object _min;
       private object _max;
       /// <summary>
       /// When true, Filter fetches each document by passing only this field name to GetDoc; when
       /// false it uses the plain GetDoc(i) call.
       /// </summary>
       private bool _enableDocCache;

       /// <summary>
       /// 构造方法，指定字段名和范围
       /// </summary>
       /// <param name="fieldname">字段名</param>
       /// <param name="minValue">字段最小值</param>
       /// <param name="maxValue">字段最大值</param>
       public FieldFilter(string fieldname, object minValue, object maxValue) : this(fieldname, minValue, maxValue, true) { }

       /// <summary>
       /// 构造方法，指定字段名、字段范围，文档缓存启用
       /// </summary>
       /// <param name="fieldname">字段名</param>
       /// <param name="minValue">字段最小值</param>
       /// <param name="maxValue">字段最大值</param>
       /// <param name="enableDocCache">文档缓存启用</param>
       public FieldFilter(string fieldname, object minValue, object maxValue, bool enableDocCache)
       {
           _fieldname = fieldname;
           _min = minValue;
           _max = maxValue;
           _enableDocCache = enableDocCache;
       }

       /// <summary>
       /// 结果过滤实现函数
       /// </summary>
       /// <param name="hits">检索结果</param>
       public void Filter(Hits hits)
       {
           IComparer c = null;
           Field f = null;
           for (int i = 0; i < hits.Count; i++)
           {
               Document doc;
               if (_enableDocCache)
                   doc = hits.GetDoc(i, new string[] { _fieldname });
               else
                   doc = hits.GetDoc(i);
               // Comparer.Compare orders null before any non-null value and compares two strings
               // with the current culture. Otherwise it uses the first value's IComparable, and it
               // throws ArgumentException if neither side implements it. A new Comparer is built
               // for each hit.
               c = new Comparer(CultureInfo.CurrentCulture);
               // A document that lacks the field yields null here, which sorts below any non-null
               // minimum, so such a document is removed by the first check.
               f = doc.GetField(_fieldname);
               // Both bounds are inclusive: with min 10 and max 20, the values 10 and 20 stay, 9
               // is dropped here and 25 fails the next check.
               if (c.Compare(f?.Value, _min) < 0)
               {
                   hits.HitDocs.RemoveAt(i);
                   // RemoveAt shifts the later hits down by one, so stepping i back makes the loop
                   // examine the hit that moved into slot i instead of skipping it.
                   i--;
                   continue;
               }
               if (c.Compare(f?.Value, _max) > 0)
               {
                   hits.HitDocs.RemoveAt(i);
                   i--;
                   continue;
               }
           }
       }

       /// <summary>
       /// 重写比较方法
       /// </summary>
       /// <param name="obj">要比较的对象</param>
       /// <returns>二者相等的返回真</returns>
       public override bool Equals(object obj)
       {
           FieldFilter f = obj as FieldFilter;
           if (f == null)
               return false;
           return (_fieldname.Equals(f._fieldname)) && (_min.Equals(f._min)) && (_max.Equals(f._max)) && (_enableDocCache.Equals(f._enableDocCache));
       }

       /// <summary>
       /// 重写散列Hash计算函数
       /// </summary>
       /// <returns>整数散列Hash值</returns>
       public override int GetHashCode()
       {
           // Combines the four member hash codes into a tagged string and hashes that string, so
           // filters that are equal under Equals get the same value.
           string s = string.Format("ZENDAREL.SEARCH.FIELDFILTER_{0}_{1}_{2}_{3}", _fieldname.GetHashCode(),_min.GetHashCode(),_max.GetHashCode(),_enableDocCache.GetHashCode());
           return s.GetHashCode();
       }
    }
}
