namespace Syrenor.Analysis
{
    /// <summary>
    /// Forward or backward maximum matching, or both.
    /// </summary>
    internal enum WordProcessType
    {
        Forward,
        Backward,
        Both
    }
}
