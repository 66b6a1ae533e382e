// Stands in for SQLite.Net-PCL's SQLite.Net.SQLiteConnection: sqlite-net-pcl's connection, with the
// tables mapped from our [PrimaryKey]/[AutoIncrement] (sqlite-net reads only its own attributes).
using System;
using System.Linq;
using System.Reflection;
using SqlNet = SQLite;

namespace SQLite.Net
{
    public class SQLiteConnection : SqlNet.SQLiteConnection
    {
        public SQLiteConnection(string databasePath) : base(databasePath)
        {
        }

        // Every use of a type goes through here first, so sqlite-net caches the mapping with our key.
        public SqlNet.TableMapping Map(Type type)
        {
            var key = type.GetProperties().FirstOrDefault(p => p.IsDefined(typeof(Attributes.PrimaryKeyAttribute)));
            var flags = SqlNet.CreateFlags.None;
            if (key != null)
            {
                if (!string.Equals(key.Name, "Id", StringComparison.OrdinalIgnoreCase))
                    throw new NotSupportedException(type.Name + ": only a primary key named Id is supported");
                flags = SqlNet.CreateFlags.ImplicitPK;
                if (key.IsDefined(typeof(Attributes.AutoIncrementAttribute)))
                    flags |= SqlNet.CreateFlags.AutoIncPK;
            }
            return GetMapping(type, flags);
        }
    }
}
