using System;
using System.Collections.Generic;
using System.Reflection;

namespace Syrenor.Collections {

    [Serializable]
    internal class UniqueList<T> : List<T> {
        private IDictionary<object, object> m_Dict = new Dictionary<object, object>();

        public string UniqueField { get; private set; }

        public UniqueList(string uniqueField) => UniqueField = uniqueField;
        public UniqueList(string uniqueField, int capacity) : base(capacity) => UniqueField = uniqueField;

        public void Add(T item) {
            if (string.IsNullOrEmpty(UniqueField)) {
                throw new Exception();
            }

            lock (this) {
                PropertyInfo info = typeof(T).GetProperty(UniqueField);
                object key = info.GetValue(item, null);
                if (m_Dict.ContainsKey(key)) {
                    throw new Exception();
                }

                base.Add(item);
                m_Dict.Add(key, null);
            }
        }

    }

}
