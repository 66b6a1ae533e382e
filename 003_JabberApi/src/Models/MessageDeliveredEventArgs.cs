/*
 * Reports that the message with Id was delivered to Receiver.
 */
using System;

namespace Gem.Jabber
{
    public class MessageDeliveredEventArgs : EventArgs
    {
        public MessageDeliveredEventArgs(string id, string receiver)
        {
            Id = id;
            Receiver = receiver;
        }

        public string Id { get; internal set; }
        /// <summary>
        /// Unlike Id, this setter is public, so any handler may change it.
        /// </summary>
        public string Receiver { get; set; }
    }
}
