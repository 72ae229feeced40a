using System;
using System.Collections.Generic;
using System.Reflection;

namespace Syrenor.Collections {

    [Serializable]
    // ICollection<T> is declared again so that adds through IList<T>, as Document.Fields makes them, come here.
    internal class UniqueList<T> : List<T>, ICollection<T> {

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
                // Checked against the items now in the list, so a removal through List<T> leaves no stale key.
                if (Exists(x => Equals(info.GetValue(x, null), key))) {
                    throw new Exception();
                }

                base.Add(item);
            }
        }

    }

}
