namespace Syrenor.Search
{
    /// <summary>
    /// Removes hits from a result.
    /// </summary>
    internal interface IHitsFilter
    {
        void Filter(Hits hits);
    }
}
