namespace Syrenor.Index
{
    /// <summary>
    /// An index that is both searched and written.
    /// </summary>
    interface IIndexer : IQueriable, IIndexable
    {
    }
}
