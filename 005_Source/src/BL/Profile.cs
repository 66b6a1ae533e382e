/*
 * Raw profile fields that a Contact constructor copies into contact properties.
 */
namespace Gem.SQLite.BL
{
	public class Profile
	{
		public int profileid;
		public string phone;
		public string nickname;
		public string bigavatarurl;
		public string smallavatarurl;
		public Profile()
		{
		}
	}
}
