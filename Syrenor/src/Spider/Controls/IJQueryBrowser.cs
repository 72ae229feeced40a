namespace Syrenor.Spider.Controls
{
    /// <summary>
    /// Marks a browser that runs jQuery selections on its pages.
    /// </summary>
    internal interface IJQueryBrowser
    {
    }
}
