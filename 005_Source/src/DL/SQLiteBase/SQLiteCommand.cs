/*
 * Abstract command type returned by SQLiteConnection.CreateCommand; it has no members.
 */
using Gem.SQLite.DL.SQLite;

namespace Gem.SQLite.DL.SQLiteBase
{
	public abstract class SQLiteCommand
	{
		protected SQLiteCommand ()
		{
		}
	}
}
