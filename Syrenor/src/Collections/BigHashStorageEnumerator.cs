/*
 * Chains the enumerators of every store in a BigHashStorage's m_BHSList, in list order, into one
 * sequence; Key, Value, Entry and Current forward to the store now being walked.
 */
using System;
using System.Collections;

namespace Syrenor.Collections {
    internal sealed class BigHashStorageEnumerator : IDictionaryEnumerator {
        private int m_Index;
        private IDictionaryEnumerator m_IDE;
        private BigHashStorage m_BHS;

        public BigHashStorageEnumerator(BigHashStorage ht) {
            m_BHS = ht;
            // Starts on store 0, so the list must hold at least one store.
            m_IDE = m_BHS.m_BHSList[m_Index].GetEnumerator();
        }

        public DictionaryEntry Entry {
            get { return new DictionaryEntry(m_IDE.Key, m_IDE.Value); }
        }
        public object Key {
            get { return m_IDE.Key; }
        }
        public object Value {
            get { return m_IDE.Value; }
        }
        public object Current {
            get { return m_IDE.Current; }
        }

        public bool MoveNext() {
            if (m_IDE.MoveNext() == false) {
                m_Index++;
                // 已经遍历到最后一个集合的最后一个元素了，返回false
                if (m_Index >= m_BHS.m_BHSList.Count) {
                    return false;
                }
                // 转入下一个集合
                m_IDE = m_BHS.m_BHSList[m_Index].GetEnumerator();
                // Recursing skips empty stores: each one moves the index on again until an item is
                // found or the list ends.
                return MoveNext();
            }
            // 如果当前枚举还没结束，返回true
            return true;
        }

        public void Reset() {
            m_Index = 0;
            m_IDE = m_BHS.m_BHSList[m_Index].GetEnumerator();
        }

        public void Dispose() {

        }
    }
}
