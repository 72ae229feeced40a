namespace Syrenor.Index
{
    /// <summary>
    /// The numbers of the deleted documents.
    /// </summary>
    interface IDeletedDocIdSet
    {
        bool Contains(int docId);

        void Add(int docId);

        void Remove(int docId);

        void Clear();
    }
}
