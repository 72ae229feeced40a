using System.Collections.Generic;

namespace Syrenor.Index
{
    /// <summary>
    /// The sorted value sequence of each sort field.
    /// </summary>
    interface IFieldSeqCollection
    {
        List<string> FieldNames { get; }

        IFieldSeq OpenOrCreate(string fieldName);
    }
}
