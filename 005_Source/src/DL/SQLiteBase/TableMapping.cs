/*
 * Abstract mapping type taken by SQLiteConnection's non-generic query overloads.
 */
namespace Gem.SQLite.DL.SQLiteBase
{
	public abstract class TableMapping
	{
		protected TableMapping ()
		{
		}
	}
}
