/*
 * Opens the app's SQLite database file gem.db3 in the personal folder, creating a new Connection
 * on every call.
 */
using System;
using System.IO;
using Gem.SQLite;
using Gem.SQLite.DL.SQLiteBase;
using Gem.SQLite.DL.SQLite;

namespace Gem.Droid
{
    public class SqliteAndroid : ISqlite
    {
        public SqliteAndroid()
        {
        }

        public SQLiteConnection GetConnection()
        {
            var dbFileName = "gem.db3";
            string docFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var path = Path.Combine(docFolder, dbFileName);

            return new Connection(path);
        }
    }
}
