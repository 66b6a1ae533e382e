/*
 * Abstract base that gives entities an auto-incremented primary key Id.
 */
using Gem.SQLite.DL.SQLite;

namespace Gem.SQLite.BL.Contracts
{
	public abstract class BusinessEntityBase : IBusinessEntity
	{
		public BusinessEntityBase()
		{
		}

		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
	}
}
