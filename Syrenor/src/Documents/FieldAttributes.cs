using System;

namespace Syrenor.Documents
{
    /// <summary>
    /// How a field is indexed and stored. Written to the document store as one byte, so the values
    /// must not change.
    /// </summary>
    [Flags]
    enum FieldAttributes : byte
    {
        None = 0,
        Index = 1,
        Analyse = 2,
        Sort = 4,
        UnStore = 8,
        Compress = 16
    }
}
