using Gem.SQLite.DL.SQLite;

namespace Gem.SQLite.BL
{
	/// <summary>
	/// Contact DBInfo
	/// </summary>
	public class Contact
	{
		public Contact()
		{
		}

		/// <summary>
		/// Id comes from the profile id, so the primary key is the profile's, not one from the
		/// database. IsInBookmark and IsOnline stay false.
		/// </summary>
		public Contact(Profile contact, int dbId)
		{
			Id = contact.profileid;
			DbId = dbId;
			Nickname = contact.nickname;
			Phone = contact.phone;
			SmallPhotoUrl = contact.smallavatarurl;
			LargePhotoUrl = contact.bigavatarurl;
		}

		/// <summary>
		/// Copies every property, including the bookmark and online flags that the Profile
		/// constructor leaves unset.
		/// </summary>
		public Contact(Contact contact)
		{
			Id = contact.Id;
			DbId = contact.DbId;
			Nickname = contact.Nickname;
			Phone = contact.Phone;
			SmallPhotoUrl = contact.SmallPhotoUrl;
			LargePhotoUrl = contact.LargePhotoUrl;
			IsInBookmark = contact.IsInBookmark;
			IsOnline = contact.IsOnline;
		}

		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		[PrimaryKey]

		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the db identifier.
		/// </summary>
		/// <value>The db identifier.</value>
		public int DbId { get; set; }

		/// <summary>
		/// Gets or sets the nickname.
		/// </summary>
		/// <value>The nickname.</value>
		public string Nickname { get; set; }

		/// <summary>
		/// Gets or sets the phone number.
		/// </summary>
		/// <value>The phone.</value>
		public string Phone { get; set; }

		/// <summary>
		/// Gets or sets the url of the small avatar.
		/// </summary>
		/// <value>The small photo URL.</value>
		public string SmallPhotoUrl { get; set; }

		/// <summary>
		/// Gets or sets the value indicating sending url for bigger avatar.
		/// </summary>
		/// <value>The large photo URL.</value>
		public string LargePhotoUrl { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is in bookmark.
		/// </summary>
		/// <value><c>true</c> if this instance is in bookmark; otherwise, <c>false</c>.</value>
		public bool IsInBookmark { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is online.
		/// </summary>
		/// <value><c>true</c> if this instance is online; otherwise, <c>false</c>.</value>
		public bool IsOnline { get; set; }

		/// <summary>
		/// IsOnline is left out of this text, so two contacts differing only in online state print
		/// the same.
		/// </summary>
		public override string ToString()
		{
			return string.Format("[ContactDB: Id={0}, DbId={1}, Nickname={2}, Phone={3}, SmallPhotoUrl={4}, LargePhotoUrl={5}, IsInBookmark={6}]", Id, DbId, Nickname, Phone, SmallPhotoUrl, LargePhotoUrl, IsInBookmark);
		}
	}
}
