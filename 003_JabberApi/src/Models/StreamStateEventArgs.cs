/*
 * Reports a Jabber.Net StreamState value to handlers; only this assembly can change it afterwards.
 */
using System;
using Jabber.Net;

namespace Gem.Jabber
{
    public class StreamStateEventArgs : EventArgs
    {
        public StreamStateEventArgs(StreamState state)
        {
            State = state;
        }

        public StreamState State
        {
            get;
            internal set;
        }
    }
}
