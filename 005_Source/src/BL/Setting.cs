/*
 * Key-value settings row with an auto-incremented Id; GetSetting looks rows up by Key.
 */
using Gem.SQLite.DL.SQLite;

namespace Gem.SQLite.BL
{
	public class Setting
	{
		public Setting()
		{
		}

		[AutoIncrement, PrimaryKey]
		public int Id { get; set; }

		public string Key { get; set; }

		public string Value { get; set; }
	}
}
