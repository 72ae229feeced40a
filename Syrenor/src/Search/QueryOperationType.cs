namespace Syrenor.Search
{
    /// <summary>
    /// How a boolean query joins its two parts.
    /// </summary>
    internal enum QueryOperationType
    {
        AND,
        OR
    }
}
