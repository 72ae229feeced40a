using System.Collections.Generic;

namespace Syrenor.Index
{
    /// <summary>
    /// The keyword index of each indexed field.
    /// </summary>
    interface IFieldIndexCollection
    {
        List<string> FieldNames { get; }

        IFieldIndex OpenOrCreate(string fieldName);
    }
}
