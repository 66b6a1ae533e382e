/*
 * Reports that the message with Id was sent to Receiver.
 */
using System;

namespace Gem.Jabber
{
    public class MessageSentEventArgs : EventArgs
    {
        public MessageSentEventArgs(string id, string receiver)
        {
            Id = id;
            Receiver = receiver;
        }

        /// <summary>
        /// Message id
        /// </summary>
        public string Id { get; internal set; }
        /// <summary>
        /// Unlike Id, this setter is public, so any handler can rewrite it.
        /// </summary>
        public string Receiver { get; set; }
    }
}
