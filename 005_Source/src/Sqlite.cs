using Gem.SQLite.DL.SQLiteBase;

namespace Gem.SQLite
{
	/// <summary>
	/// Sqlite.
	/// </summary>
	public interface ISqlite
	{
		/// <summary>
		/// Gets the connection.
		/// </summary>
		/// <returns>The connection.</returns>
		SQLiteConnection GetConnection();
	}
}
