namespace Syrenor.Analysis
{
    /// <summary>
    /// Tells WordTokenStream of words that stand beside its dictionary.
    /// </summary>
    internal interface IWordPreprocessor
    {
        bool IsKeyword(string text);
    }
}
