/*
 * Enumerates a non-generic IList by index, starting before the first element; Current is null
 * until the first MoveNext and again after Reset.
 */
using System.Collections;
using System.Collections.Generic;

namespace Syrenor.Collections
{
    class BigListEnumerator : IEnumerator
    {
        int index = -1;
        IList list;

        public BigListEnumerator(IList list)
        {
            this.list = list;
        }

        /// <summary>
        /// 取得列表中位于枚举数当前位置元素。
        /// </summary>
        public object Current
        {
            get
            {
                if (index >= 0)
                    return list[index];
                return null;
            }
        }

        /// <summary>
        /// 将枚举数推进到集合的下一个元素。
        /// </summary>
        /// <returns>如果枚举数成功地推进到下一个元素，则为 true；如果枚举数越过集合的结尾，则为 false。</returns>
        public bool MoveNext()
        {
            // Count is read on each call, so elements added during enumeration are reached; index
            // keeps growing past the end.
            index++;
            return index < list.Count;
        }

        /// <summary>
        /// 将枚举数设置为初始位置，它位于集合中第一个元素的前面。
        /// </summary>
        public void Reset()
        {
            index = -1;
        }
    }
}
