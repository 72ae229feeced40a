namespace Syrenor.Search
{
    /// <summary>
    /// Gives each hit its score for a query.
    /// </summary>
    internal interface IHitsScorer
    {
        void Score(Hits hits, Query query);
    }
}
