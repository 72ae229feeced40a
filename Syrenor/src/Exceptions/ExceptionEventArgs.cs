using System;

namespace Syrenor.Exceptions
{
    /// <summary>
    /// Carries an exception that was caught and reported through an event instead of being thrown.
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        public Exception Error { get; set; }
    }
}
