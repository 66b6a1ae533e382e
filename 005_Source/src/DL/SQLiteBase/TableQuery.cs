/*
 * Abstract enumerable of table rows, returned by SQLiteConnection.Table<T>.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using Gem.SQLite.DL.SQLite;

namespace Gem.SQLite.DL.SQLiteBase
{
	public abstract class TableQuery<T> : IEnumerable<T>
		where T : new()
	{
		protected TableQuery()
		{
		}

		public abstract IEnumerator<T> GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator()
		{
			// Non-generic enumeration forwards to the generic one, so a subclass implements only
			// that one.
			return GetEnumerator();
		}
	}
}
