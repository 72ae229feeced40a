using System;

namespace Syrenor.Spider.Controls
{
    internal delegate void RaiseLogEventHandler(object sender, JQueryBrowserLogEventArgs e);

    /// <summary>
    /// One log line written by a JQueryBrowser.
    /// </summary>
    internal class JQueryBrowserLogEventArgs : EventArgs
    {
        public string LogText { get; private set; }

        public JQueryBrowserLogEventArgs(string logText)
        {
            LogText = logText;
        }
    }
}
