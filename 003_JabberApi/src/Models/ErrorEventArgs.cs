/*
 * Passes an exception to event handlers, read-only outside this assembly.
 */
using System;

namespace Gem.Jabber
{
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; internal set; }
    }
}
