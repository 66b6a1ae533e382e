/*
 * Plain data holder for one chat-list row: the other party, display name, avatar and background,
 * last message and times, unseen count and chat type.
 */
using System;

namespace Gem.SQLite.BL
{
	public class ChatHistory
	{
		public ChatHistory()
		{
		}

		public long Id { get; set; }

		public string DisplayName { get; set; }

		public string Receiver { get; set; }

		public string PhotoId { get; set; }

		public int BackgroundId { get; set; }

		public int UnseenMessageCount { get; set; }

		public DateTime ChatModifiedAt { get; set; }

		public string LastMessage { get; set; }

		public DateTime Stamp { get; set; }

		public Enums.ChatType ChatType { get; set; }
	}
}
