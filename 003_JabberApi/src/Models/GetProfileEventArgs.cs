/*
 * Delivers a fetched UserProfile to event handlers; only this assembly can replace it afterwards.
 */
using System;

namespace Gem.Jabber
{
    public class GetProfileEventArgs : EventArgs
    {
        public GetProfileEventArgs(UserProfile userProfile)
        {
            this.UserProfile = userProfile;
        }

        public UserProfile UserProfile { get; internal set; }
    }
}
