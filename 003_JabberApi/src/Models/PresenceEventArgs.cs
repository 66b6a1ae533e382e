/*
 * Reports a contact's presence change, identified by a phone string, as online or not; both values
 * are read-only outside this assembly.
 */
using System;

namespace Gem.Jabber
{
    public class PresenceEventArgs : EventArgs
    {
        public PresenceEventArgs(string phone, bool isOnline)
        {
            Phone = phone;
            IsOnline = isOnline;
        }

        public string Phone { get; internal set; }
        public bool IsOnline { get; internal set; }
    }
}
