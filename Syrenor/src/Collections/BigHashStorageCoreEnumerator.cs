/*
 * Walks the occupied slots of a BigHashStorageCore in slot order and yields each as a key/value
 * DictionaryEntry. The constructor copies the core's Map bitmap, and MoveNext scans that copy from
 * m_Pos for the next set bit, then reads the key by slot and the value through the core's indexer.
 * Slots set after the copy are not visited, but values are read live. Reset restarts at slot 0
 * with a fresh copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Syrenor.Collections {

    // 遍历HashTable的子类
    internal class BigHashStorageCoreEnumerator : IDictionaryEnumerator {
        private BigHashStorageCore m_BHSC;
        private BitArray m_Map;
        private int m_Pos;
        private DictionaryEntry m_Entry = new DictionaryEntry();

        public BigHashStorageCoreEnumerator(BigHashStorageCore ht) {
            m_BHSC = ht;
            m_Map = (BitArray)m_BHSC.Map.Clone();
        }

        public DictionaryEntry Entry {
            get { return m_Entry; }
        }
        public object Key {
            get { return m_Entry.Key; }
        }
        public object Value {
            get { return m_Entry.Value; }
        }
        object IEnumerator.Current {
            get { return m_Entry; }
        }

        /// <summary>
        /// Example: bits 0,1,0,1 give slot 1 then slot 3 (m_Pos becomes 2, then 4); the third call
        /// reaches Count and returns false.
        /// </summary>
        public bool MoveNext() {
            int i = m_Pos;
            while (true) {
                if (i >= m_Map.Count) {
                    return false;
                }
                if (m_Map[i] == true) { //有数据 
                    // 取数据
                    string s = m_BHSC.GetKeyByPos(i);
                    object o = m_BHSC[s];
                    m_Entry = new DictionaryEntry(s, o);
                    // 下一个需要遍历的位置
                    m_Pos = i + 1;
                    // 如果当前枚举还没结束，返回true
                    return true;
                }
                i++; // continue while;
            }

        }

        public void Reset() {
            m_Pos = 0;
            m_Map = (BitArray)m_BHSC.Map.Clone();
        }

        public void Dispose() {
            this.m_Map = null;
        }
    }
}
