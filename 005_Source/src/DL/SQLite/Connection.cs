/*
 * Stores the BL objects in a SQLite file through sqlite-net, building its own SQL from reflection
 * rather than from sqlite-net's table mapping. Map reads a type's public read-write properties
 * once and caches them as Columns. CreateTable, Insert, Update and Delete turn those columns into
 * SQL text with bracket-quoted names and ? parameters, and run it on the inner sqlite-net
 * connection db. Table<T> reads every row at the call and hands them over as a ListQuery. The
 * other members of the base class throw NotSupportedException, so callers can use only the ones
 * implemented here.
 */
using Gem.SQLite.BL;
using Gem.SQLite.DL.SQLiteBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SqlNet = SQLite;

namespace Gem.SQLite.DL.SQLite
{
	/// <summary>
	/// An open connection to a SQLite database file, executed by sqlite-net.
	/// Tables are mapped from the public properties and the attributes of this namespace.
	/// </summary>
	public class Connection : SQLiteConnection
	{
		/// <summary>
		/// The tables TaskDatabase creates under their own names, also reached without a name.
		/// </summary>
		private static readonly Dictionary<Type, string> TableNames = new Dictionary<Type, string>
		{
			{ typeof(Contact), "Users" },
			{ typeof(Emoticon), "Emoticons" }
		};

		/// <summary>
		/// The sqlite-net connection that runs every statement below; Close closes it.
		/// </summary>
		private readonly SqlNet.SQLiteConnection db;
		/// <summary>
		/// Columns per mapped type, filled by Map on first use so that reflection runs once per
		/// type.
		/// </summary>
		private readonly Dictionary<Type, Column[]> mappings = new Dictionary<Type, Column[]>();

		public Connection(string databasePath) : base(databasePath)
		{
			db = new SqlNet.SQLiteConnection(databasePath);
		}

		public override int CreateTable<T>()
		{
			// The name comes from TableName: Contact gives the table Users, Emoticon gives
			// Emoticons, and any other type its class name.
			return CreateTable<T>(TableName(typeof(T)));
		}

		public override int CreateTable<T>(string tablename)
		{
			var columns = Map(typeof(T));
			// Example: a type Item with int Id marked PrimaryKey and AutoIncrement and a string
			// Name gives create table if not exists [Item] ([Id] integer primary key
			// autoincrement, [Name] varchar). The result returned is that of this statement alone,
			// not of the index statements.
			var result = db.Execute(string.Format("create table if not exists {0} ({1})", Quote(tablename), string.Join(", ", columns.Select(c => c.Declaration))));
			foreach (var column in columns.Where(c => c.Indexed))
			{
				// Each Indexed column gets its own index named table_column, e.g. [Item_Name] on
				// [Item] ([Name]); if not exists lets CreateTable run again on an existing table.
				db.Execute(string.Format("create index if not exists {0} on {1} ({2})", Quote(tablename + "_" + column.Name), Quote(tablename), Quote(column.Name)));
			}
			return result;
		}

		public override List<T> Query<T>(string query, params object[] args)
		{
			return db.Query<T>(query, args);
		}

		public override TableQuery<T> Table<T>()
		{
			// The rows are read here, once, with select *, and not when the query is enumerated.
			return new ListQuery<T>(Query<T>(string.Format("select * from {0}", Quote(TableName(typeof(T))))));
		}

		public override int Insert(object obj)
		{
			return Insert(TableName(obj.GetType()), obj);
		}

		public override int Insert(string tableName, object obj)
		{
			return Insert(tableName, obj, "insert");
		}

		public override int InsertOrReplace(object obj)
		{
			// The same statement as Insert with the verb insert or replace, so SQLite replaces a
			// row that has the same primary key.
			return Insert(TableName(obj.GetType()), obj, "insert or replace");
		}

		public override int Update(object obj)
		{
			return Update(obj, obj.GetType(), null);
		}

		public override int Update(object obj, Type objType, string tableName)
		{
			var columns = Map(objType);
			var key = PrimaryKey(objType, columns);
			// The values follow the order of the SQL below: every non-key column as Map lists it,
			// then the key for the where clause.
			var values = columns.Where(c => c != key).Select(c => c.Property.GetValue(obj)).Concat(new[] { key.Property.GetValue(obj) });
			// Without a tableName the table comes from TableName, as it does for Insert and
			// Delete.
			var sql = string.Format("update {0} set {1} where {2} = ?", Quote(tableName ?? TableName(objType)),
				string.Join(", ", columns.Where(c => c != key).Select(c => Quote(c.Name) + " = ?")), Quote(key.Name));
			return db.Execute(sql, values.ToArray());
		}

		public override int Delete<T>(T obj)
		{
			// PrimaryKey throws NotSupportedException for a type with no PrimaryKey property,
			// before any SQL runs.
			var key = PrimaryKey(obj.GetType(), Map(obj.GetType()));
			return db.Execute(string.Format("delete from {0} where {1} = ?", Quote(TableName(obj.GetType())), Quote(key.Name)), key.Property.GetValue(obj));
		}

		public override int DeleteAll<T>(string tablename)
		{
			// Removes every row but keeps the table and its indexes.
			return db.Execute(string.Format("delete from {0}", Quote(tablename)));
		}

		public override void Close()
		{
			db.Close();
		}

		public override SQLiteCommand CreateCommand(string cmdText, params object[] ps)
		{
			throw new NotSupportedException();
		}

		public override int Execute(string query, params object[] args)
		{
			throw new NotSupportedException();
		}

		public override IEnumerable<T> DeferredQuery<T>(string query, params object[] args)
		{
			throw new NotSupportedException();
		}

		public override List<object> Query(TableMapping map, string query, params object[] args)
		{
			throw new NotSupportedException();
		}

		public override IEnumerable<object> DeferredQuery(TableMapping map, string query, params object[] args)
		{
			throw new NotSupportedException();
		}

		public override T Get<T>(object pk)
		{
			throw new NotSupportedException();
		}

		public override void BeginTransaction()
		{
			throw new NotSupportedException();
		}

		public override void Rollback()
		{
			throw new NotSupportedException();
		}

		public override void Commit()
		{
			throw new NotSupportedException();
		}

		public override void RunInTransaction(Action action)
		{
			throw new NotSupportedException();
		}

		public override int InsertAll(System.Collections.IEnumerable objects)
		{
			throw new NotSupportedException();
		}

		public override int Insert(object obj, Type objType)
		{
			throw new NotSupportedException();
		}

		public override int Insert(object obj, string extra)
		{
			throw new NotSupportedException();
		}

		public override int Insert(object obj, string extra, Type objType)
		{
			throw new NotSupportedException();
		}

		public override int Update(object obj, Type objType)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Inserts obj into the table; an auto-increment key left at 0 is assigned by the database and written back.
		/// </summary>
		private int Insert(string tableName, object obj, string verb)
		{
			// An auto-increment column still at 0 is left out so that SQLite assigns the key; a
			// nonzero value is inserted as given. Example: Id 0 and Name "x" give insert into
			// [Item] ([Name]) values (?).
			var columns = Map(obj.GetType()).Where(c => !(c.AutoIncrement && 0.Equals(c.Property.GetValue(obj)))).ToArray();
			var sql = string.Format("{0} into {1} ({2}) values ({3})", verb, Quote(tableName),
				string.Join(", ", columns.Select(c => Quote(c.Name))), string.Join(", ", columns.Select(c => "?")));
			var result = db.Execute(sql, columns.Select(c => c.Property.GetValue(obj)).ToArray());
			// Map is cached, so this second call gets the same columns, including the
			// auto-increment one filtered out above.
			var autoIncrement = Map(obj.GetType()).FirstOrDefault(c => c.AutoIncrement);
			if (autoIncrement != null)
			{
				// last_insert_rowid is read as a long, and ChangeType converts it to the
				// property's own type, such as int, before it is set on obj.
				autoIncrement.Property.SetValue(obj, Convert.ChangeType(db.ExecuteScalar<long>("select last_insert_rowid()"), autoIncrement.Property.PropertyType));
			}
			return result;
		}

		private static string TableName(Type type)
		{
			string name;
			return TableNames.TryGetValue(type, out name) ? name : type.Name;
		}

		private static string Quote(string name)
		{
			// A ] inside a name is doubled so that it cannot end the quoting: a]b becomes [a]]b].
			return "[" + name.Replace("]", "]]") + "]";
		}

		private static Column PrimaryKey(Type type, Column[] columns)
		{
			// The first property marked PrimaryKey is the key; any further one marked so is
			// treated by Update as a plain column in its set list.
			var key = columns.FirstOrDefault(c => c.PrimaryKey);
			if (key == null)
			{
				throw new NotSupportedException("Cannot update or delete " + type.Name + ": it has no PrimaryKey");
			}
			return key;
		}

		private Column[] Map(Type type)
		{
			Column[] columns;
			if (!mappings.TryGetValue(type, out columns))
			{
				// Only public instance properties with both a getter and a setter become columns,
				// in the order GetProperties returns them; IgnoreAttribute, inherited ones
				// included, leaves a property out.
				columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
					.Where(p => p.CanRead && p.CanWrite && !p.IsDefined(typeof(IgnoreAttribute), true))
					.Select(p => new Column(p)).ToArray();
				mappings[type] = columns;
			}
			return columns;
		}

		/// <summary>
		/// A column of a mapped table: one public property.
		/// </summary>
		private class Column
		{
			public Column(PropertyInfo property)
			{
				Property = property;
				PrimaryKey = property.IsDefined(typeof(PrimaryKeyAttribute), true);
				AutoIncrement = property.IsDefined(typeof(AutoIncrementAttribute), true);
				Indexed = property.IsDefined(typeof(IndexedAttribute), true);
				var maxLength = property.GetCustomAttribute<MaxLengthAttribute>(true);
				var collation = property.GetCustomAttribute<CollationAttribute>(true);
				// Declaration is the column's text in create table: the quoted name, the SQL type,
				// then primary key, autoincrement and collate as the attributes ask, e.g. [Id]
				// integer primary key autoincrement.
				Declaration = Quote(Name) + " " + SqlType(property.PropertyType, maxLength)
					+ (PrimaryKey ? " primary key" : "") + (AutoIncrement ? " autoincrement" : "")
					+ (collation != null ? " collate " + collation.Value : "");
			}

			public PropertyInfo Property { get; private set; }
			public string Name { get { return Property.Name; } }
			public bool PrimaryKey { get; private set; }
			public bool AutoIncrement { get; private set; }
			public bool Indexed { get; private set; }
			public string Declaration { get; private set; }

			/// <summary>
			/// The column type as sqlite-net binds the value: bool and enum as integer, DateTime as ticks.
			/// </summary>
			private static string SqlType(Type type, MaxLengthAttribute maxLength)
			{
				// A nullable property maps like its underlying type, so int? gives integer.
				type = Nullable.GetUnderlyingType(type) ?? type;
				if (type == typeof(int) || type == typeof(long) || type == typeof(bool) || type.IsEnum)
				{
					return "integer";
				}
				if (type == typeof(DateTime))
				{
					return "bigint";
				}
				if (type == typeof(double) || type == typeof(float))
				{
					return "float";
				}
				if (type == typeof(byte[]))
				{
					return "blob";
				}
				// Strings and any type not matched above fall through to varchar; MaxLength(140)
				// gives varchar(140).
				return maxLength != null ? "varchar(" + maxLength.Value + ")" : "varchar";
			}
		}

		/// <summary>
		/// The rows of a table, read when the query is made.
		/// </summary>
		private class ListQuery<T> : TableQuery<T> where T : new()
		{
			private readonly List<T> rows;

			public ListQuery(List<T> rows)
			{
				this.rows = rows;
			}

			public override IEnumerator<T> GetEnumerator()
			{
				return rows.GetEnumerator();
			}
		}
	}
}
