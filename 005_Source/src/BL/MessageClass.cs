/*
 * Message payload that MessageUtil serializes to and from XML text.
 */
namespace Gem.SQLite.BL
{
	public class MessageClass
	{
		public MessageClass()
		{
		}

		public Enums.MessageType Type { get; set; }
		public string Body { get; set; }
		public string Image { get; set; }
		public string Par1 { get; set; }
	}
}
