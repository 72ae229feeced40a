namespace Syrenor.Index
{
    /// <summary>
    /// Maps a document number to its place in a field's sequence.
    /// </summary>
    interface IFieldSeqReversedIndex
    {
        void IncreaseTo(int newSize);

        void Set(int docId, int value);

        int Single(int docId);
    }
}
