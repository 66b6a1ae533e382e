using Gem.SQLite.BL.Contracts;
using Gem.SQLite.DL.SQLite;
using System;

namespace Gem.SQLite.BL
{
	public class History : IBusinessEntity
	{
		public History()
		{
		}

		/// <summary>
		/// Receiver always holds the other party: the sender for an incoming message, the receiver
		/// for an own one.
		/// </summary>
		public History(Message message, bool ownMessage = false, Enums.ChatType type = Enums.ChatType.Chat, string chatName = "", string participants = "")
		{
			if (!ownMessage)
			{
				Receiver = message.Sender;
			}
			else
			{
				Receiver = message.Receiver;
				// chatName is used only for own messages. For incoming ones DisplayName stays null
				// whatever is passed.
				DisplayName = chatName;
			}

			// Type and Participants are set in both branches. Dates, counts and flags keep their
			// defaults here.
			Type = type;
			Participants = participants;
		}

		[AutoIncrement, PrimaryKey]
		public int Id { get; set; }

		public int ReceiverUserId { get; set; }

		/// <summary>
		/// Gets or sets the receiver id.
		/// </summary>
		/// <value>The receiver id.</value>
		public string Receiver { get; set; }

		/// <summary>
		/// Gets or sets the name of the display.
		/// </summary>
		/// <value>The name of the display.</value>
		public string DisplayName { get; set; }

		/// <summary>
		/// Gets or sets the name of the receiver.
		/// </summary>
		/// <value>The name of the receiver.</value>
		public string ReceiverName { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is security chat.
		/// </summary>
		/// <value><c>true</c> if this instance is security chat; otherwise, <c>false</c>.</value>
		public bool IsSecurityChat { get; set; }

		/// <summary>
		/// Gets or sets the background identifier.
		/// </summary>
		/// <value>The background identifier.</value>
		public int BackgroundId { get; set; }

		public bool IsMutChat { get; set; }

		public Enums.ChatType Type { get; set; }

		public DateTime ModifyDateTime { get; set; }

		public string Participants { get; set; }

		public DateTime LastMessageDate { get; set; }
		public string LastMessageText { get; set; }
		public int UnseenMessageCount { get; set; }
	}
}
