namespace Syrenor.Spider.Controls
{
    /// <summary>
    /// Tells whether a selected context is ready, for JQueryBrowser.Ready.
    /// </summary>
    internal delegate bool JQueryContextChecker(JQueryContext context);
}
