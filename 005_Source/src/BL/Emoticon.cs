/*
 * Stored emoticon row: an auto-incremented key plus a path string.
 */
using Gem.SQLite.DL.SQLite;

namespace Gem.SQLite.BL
{
	public class Emoticon
	{
		public Emoticon()
		{
		}

		[AutoIncrement, PrimaryKey]
		public int Id { get; set; }

		public string Path { get; set; }
	}
}
