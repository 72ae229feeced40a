namespace Syrenor.Spider.Controls
{
    /// <summary>
    /// A browser is Running after any navigation or selection, and Idle once nothing has happened
    /// for its idle threshold.
    /// </summary>
    public enum BrowserState
    {
        Idle,
        Running
    }
}
