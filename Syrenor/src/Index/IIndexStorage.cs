namespace Syrenor.Index
{
    /// <summary>
    /// Where an index keeps its documents, postings, sort sequences and key lists.
    /// </summary>
    interface IIndexStorage
    {
        IDocMainList DocMainList { get; }

        IFieldIndexCollection FieldIndexCollection { get; }

        IFieldSeqCollection FieldSeqCollection { get; }

        IFieldSeqReversedIndexCollection FieldSeqReversedIndexCollection { get; }

        IOrderedKeyList OrderedKeyList { get; }

        IInvertedKeyList InvertedKeyList { get; }

        IDeletedDocIdSet DeletedDocIdSet { get; }

        void OpenOrCreate();

        void Save();
    }
}
