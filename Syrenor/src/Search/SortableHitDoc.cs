/*
 * Extends a hit with a preloaded sort field name and value, which FieldSorter uses instead of a
 * lookup when the name matches its own field; both are serialized as data members.
 */
using System;
using System.Runtime.Serialization;
using Syrenor.Index;

namespace Syrenor.Search
{   
    [Serializable]
    [DataContract(Namespace = "http://engine.example/zendarel/Search")]
    internal class SortableHitDoc : HitDoc
    {
        [DataMember]
        public string FieldName { get; set; }

        [DataMember]
        public object FieldValue { get; set; }

        public SortableHitDoc(SeqDocInfo docInfo, ISearcher searcher, string fieldName, object fieldValue) : 
            base(docInfo, searcher)
        { 
            FieldName = fieldName;
            FieldValue = fieldValue;
        }
    }
    
}
