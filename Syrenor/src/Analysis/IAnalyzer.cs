using Syrenor.Documents;

namespace Syrenor.Analysis
{
    /// <summary>
    /// Splits a field's value, or a query's text, into the tokens that are indexed or searched.
    /// </summary>
    internal interface IAnalyzer
    {
        ITokenStream GetTokenStream(Field field);

        ITokenStream GetTokenStream(string text);
    }
}
