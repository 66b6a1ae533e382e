/*
 * Carries one incoming message to handlers: its id, sender, group chat, body, type string and
 * timestamp, all read-only outside this assembly.
 */
using System;
namespace Gem.Jabber
{
    public class ReceiveMesageEventArgs : EventArgs
    {
        public ReceiveMesageEventArgs(string id, string owner, string groupchat, string text, string type, DateTime stamp)
        {
            Id = id;
            Owner = owner;
            GroupChat = groupchat;
            Text = text;
            Type = type;
            Stamp = stamp;
        }

        public string Id { get; internal set; }
        public string Owner { get; internal set; }
        public string GroupChat { get; internal set; }
        public string Text { get; internal set; }
        public string Type { get; internal set; }
        /// <summary>
        /// Stamp is stored exactly as passed in, with no time-zone conversion here.
        /// </summary>
        public DateTime Stamp { get; internal set; }
    }
}
