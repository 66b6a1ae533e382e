/*
 * Names the group chat an event concerns; only this assembly can change it.
 */
using System;

namespace Gem.Jabber
{
    public class GroupChatEventArgs : EventArgs
    {
        public GroupChatEventArgs(string groupName)
        {
            GroupName = groupName;
        }

        public string GroupName { get; internal set; }
    }
}
