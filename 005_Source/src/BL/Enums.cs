/*
 * Groups the enums used by the entities and the database code.
 */
namespace Gem.SQLite.BL
{
	public class Enums
	{
		public Enums()
		{
		}

		/// <summary>
		/// Chat tab type.
		/// </summary>
		public enum ChatTabType
		{
			None,
			Actions,
			ChatTabs,
			VoiceMessage
		}

		public enum ChatType
		{
			Chat,
			GroupChat,
			UnseenStart,
			Date
		}

		public enum FilterType
		{
			None,
			Gem,
			Online
		}

		/// <summary>
		/// Sending is the status that TaskDatabase.GetNotSentMessages filters on to collect unsent
		/// messages per chat table.
		/// </summary>
		public enum MessageStatus
		{
			Sending,
			Sent,
			Delivered,
			Seen
		}

		/// <summary>
		/// GetLastChatMessage blanks preview text for several media types and swaps Text for its
		/// body.
		/// </summary>
		public enum MessageType
		{
			Text,
			Image,
			GifImage,
			Video,
			Music,
			File,
			Sticker,
			Location,
			Secured,
			AnimatedSmile,
			VoiceMessage,
			Emoticons,
			AnimatedSticker,
			Contact,
			Redirect,
			Headers
		}
	}
}
