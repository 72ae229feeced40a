using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Collections;

namespace Syrenor.Index
{
    /// <summary>
    /// Pairs a sortable value with the document it came from and a weight; DocId defaults to -1 and
    /// Boost to 1.0.
    /// </summary>
    [DataContract(Namespace = "http://search-vendor.example/zendarel/Index")]
    [Serializable()]
    internal sealed class SeqDocInfo : IComparable
    {
        private object _value;
        private int _docId;
        private float _boost = 1.0f;

        [DataMember]
        public object Value { get { return _value; } private set { _value = value; } }

        [DataMember]
        public int DocId { get { return _docId; } private set { _docId = value; } }

        [DataMember]
        public float Boost { get { return _boost; } private set { _boost = value; } }

        public SeqDocInfo(object value)
            : this(value, -1, 1.0f)
        { }

        public SeqDocInfo(object value, int docId)
            : this(value, docId, 1.0f)
        { }

        public SeqDocInfo(object value, int docId, float boost)
        {
            _value = value;
            _docId = docId;
            _boost = boost;
        }

        /// <summary>
        /// Compares the current instance with another object of the same type.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order of the objects being compared. The return value has the following meanings:Value Meaning Less than zero This instance is less than <paramref name="obj"/>. Zero This instance is equal to <paramref name="obj"/>. Greater than zero This instance is greater than <paramref name="obj"/>.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        /// 	<paramref name="obj"/> is not the same type as this instance. </exception>
        public int CompareTo(object obj)
        {
            // An argument that is not a SeqDocInfo becomes null here and fails on the next line.
            SeqDocInfo otherSeqDocInfo = obj as SeqDocInfo;

            //compare by value; the comparer puts a null value first
            if(this.Value == null || otherSeqDocInfo.Value == null || this.Value is IComparable && otherSeqDocInfo.Value is IComparable)
                return Comparer.Default.Compare(this.Value, (obj as SeqDocInfo).Value);
			//default
			return Comparer.Default.Compare(this.Value.ToString(), otherSeqDocInfo.Value.ToString());
        }
    }
}
