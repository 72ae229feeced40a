using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Syrenor.Index
{
    /// <summary>
    /// One posting: a document that holds a keyword in one field, with the document's boost and
    /// the places the keyword stands in it.
    /// </summary>
    [DataContract(Namespace = "http://search-vendor.example/zendarel/Index")]
    [Serializable()]
    internal sealed class IndexDocInfo
    {
        private int _docId;
        private float _boost = 1.0f;
        private List<Position> _positions = new List<Position>();

        [DataMember]
        public int DocId { get { return _docId; } private set { _docId = value; } }

        [DataMember]
        public float Boost { get { return _boost; } private set { _boost = value; } }

        [DataMember]
        public List<Position> Positions { get { return _positions; } private set { _positions = value; } }

        public IndexDocInfo(int docId, float boost)
        {
            _docId = docId;
            _boost = boost;
        }
    }
}
