/*
 * Gives each stored entity the integer ID that GemDB uses as its key.
 */
namespace Gem.DB
{
    public interface IDBEntity
    {
        int ID { get; set; }
    }
}
