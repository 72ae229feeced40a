namespace Syrenor.Index
{
    /// <summary>
    /// The reversed index of each sort field.
    /// </summary>
    interface IFieldSeqReversedIndexCollection
    {
        IFieldSeqReversedIndex OpenOrCreate(string fieldName);
    }
}
