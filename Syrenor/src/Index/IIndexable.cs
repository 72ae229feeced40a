namespace Syrenor.Index
{
    /// <summary>
    /// The write side of an index.
    /// </summary>
    interface IIndexable
    {
    }
}
