namespace Gem.SQLite.BL.Contracts
{
	/// <summary>
	/// Business entity.
	/// </summary>
	public interface IBusinessEntity
	{
		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		int Id { get; set; }
	}
}
