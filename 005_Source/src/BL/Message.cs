using Gem.SQLite.BL.Contracts;
using Gem.SQLite.DL.SQLite;
using System;

namespace Gem.SQLite.BL
{
	/// <summary>
	/// Id is auto-incremented, so a fresh Message has Id 0. Status and Seen start at their default
	/// values.
	/// </summary>
	public class Message : IBusinessEntity
	{
		public Message()
		{
		}

		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the Jabber identifier.
		/// </summary>
		/// <value>The Jabber identifier.</value>
		public string JabberId { get; set; }
		public string Sender { get; set; }
		public string Receiver { get; set; }
		public DateTime Stamp { get; set; }
		public DateTime Validity { get; set; }
		public string Text { get; set; }
		public bool Seen { get; set; }
		public Enums.MessageStatus Status { get; set; }
	}
}
