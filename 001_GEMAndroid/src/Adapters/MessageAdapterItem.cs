/*
 * Holds one chat list row: the message, its class and chat type, the receiver, a left placement
 * flag, and the sender copied from the message.
 */
using Gem.SQLite.BL;
using static Gem.SQLite.BL.Enums;

namespace Gem.Droid
{
    public class MessageAdapterItem : Java.Lang.Object
    {
        public bool left;
        public string receiver;
        public Gem.SQLite.BL.Message message;
        public MessageClass messageClass;
        public ChatType chatType;
        public string sender;

        public MessageAdapterItem()
        {
        }

        public MessageAdapterItem(bool left, string receiver, Gem.SQLite.BL.Message message, MessageClass messageClass, ChatType chatType)
        {
            this.left = left;
            this.receiver = receiver;
            this.message = message;
            this.messageClass = messageClass;
            // Read from the message, so this constructor needs a non-null message.
            sender = message.Sender;
            this.chatType = chatType;
        }
    }
}
