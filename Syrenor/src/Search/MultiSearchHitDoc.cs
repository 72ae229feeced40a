/*
 * Adds the id of the index a hit came from to a copy of an existing HitDoc, with IndexId as an
 * extra data member.
 */
using System;
using System.Runtime.Serialization;

namespace Syrenor.Search
{
    [Serializable]
    [DataContract(Namespace = "http://indexlib.example/zendarel/Search")]
    class MultiSearchHitDoc : HitDoc
    {
        private int _indexId;
        [DataMember]
        public int IndexId
        {
            get { return _indexId; }
            private set { _indexId = value; }
        }


        /// <summary>
        /// The base copy takes everything except the cached document.
        /// </summary>
        public MultiSearchHitDoc(int indexId, HitDoc docInfo)
            : base(docInfo)
        {
            _indexId = indexId;
        }
    }
}
