using System;
using System.Diagnostics;

namespace Syrenor.Spider.Controls
{
    internal delegate void SelectionNotFoundEventHandler(object sender, SelectionNotFoundEventArgs e);

    /// <summary>
    /// Raised when an action runs on an empty selection. Listeners may fill Context, for example
    /// through CloneFrom, so the action can still run.
    /// </summary>
    internal class SelectionNotFoundEventArgs : EventArgs
    {
        /// <summary>
        /// The context whose selection came back empty.
        /// </summary>
        public JQueryContext Context { get; set; }

        /// <summary>
        /// The stack trace at the point where the empty selection was found.
        /// </summary>
        public StackTrace StackTrace { get; set; }
    }
}
