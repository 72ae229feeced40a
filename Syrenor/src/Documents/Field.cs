/*
 * Holds one named value of a document together with its FieldAttributes flags, in a form the data
 * contract and binary serializers can write; the two-argument constructor sets the attributes to
 * None.
 */
using System;
using System.Runtime.Serialization;

namespace Syrenor.Documents
{
    [Serializable]
    [DataContract(Namespace = "http://taltaren.com/zendarel/Documents")]
    class Field
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public object Value { get; set; }

        [DataMember]
        public FieldAttributes Attribute { get; set; }

        public Field()
        {
            // for serialization.
        }

        public Field(string name, object value, FieldAttributes attribute)
        {
            Name = name;
            Value = value;
            Attribute = attribute;
        }

        public Field(string name, object value) : this(name, value, FieldAttributes.None) { }
    }
}
