using Gem.SQLite.DL.SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gem.SQLite.DL.SQLiteBase
{
	/// <summary>
	/// An open connection to a SQLite database.
	/// </summary>
	public abstract class SQLiteConnection : IDisposable
	{
		/// <summary>
		/// Get the path to the database file.
		/// </summary>
		public string DatabasePath { get; private set; }

		/// <summary>
		/// Whether to write out trace information.
		/// </summary>
		public bool Trace { get; set; }

		/// <summary>
		/// Whether to time the execution of each query.
		/// </summary>
		public bool TimeExecution { get; set; }

		/// <summary>
		/// Whether the connection is currently in a transaction.
		/// </summary>
		public bool IsInTransaction { get; protected set; }

		/// <summary>
		/// Constructs a new SQLiteConnection for the SQLite database specified by databasePath.
		/// </summary>
		/// <param name="databasePath">
		/// Specifies the path to the database file.
		/// </param>
		public SQLiteConnection(string databasePath)
		{
			// Only stores the path. This constructor neither opens nor checks the file.
			DatabasePath = databasePath;
		}

		/// <summary>
		/// Executes a "create table if not exists" on the database. It also
		/// creates any specified indexes on the columns of the table. It uses
		/// a schema automatically generated from the specified type.
		/// </summary>
		/// <returns>
		/// The number of entries added to the database schema.
		/// </returns>
		public abstract int CreateTable<T>();
		/// <summary>
		/// Same as CreateTable&lt;T&gt;() but with an explicit table name, so one type can map to a
		/// chosen table.
		/// </summary>
		public abstract int CreateTable<T>(string tablename);

		/// <summary>
		/// Dispose only calls Close, so disposing twice calls Close twice. Close must tolerate
		/// repeated calls.
		/// </summary>
		public void Dispose()
		{
			Close();
		}

		public abstract SQLiteCommand CreateCommand(string cmdText, params object[] ps);

		public abstract int Execute(string query, params object[] args);

		/// <summary>
		/// The new() constraint lets implementations build each row as new T() before filling it.
		/// </summary>
		public abstract List<T> Query<T>(string query, params object[] args) where T : new();
		public abstract IEnumerable<T> DeferredQuery<T>(string query, params object[] args) where T : new();

		public abstract List<object> Query(TableMapping map, string query, params object[] args);

		public abstract IEnumerable<object> DeferredQuery(TableMapping map, string query, params object[] args);

		public abstract TableQuery<T> Table<T>() where T: new();

		public abstract T Get<T>(object pk) where T : new();

		/// <summary>
		/// Pair each BeginTransaction with Commit or Rollback. IsInTransaction has a protected
		/// setter, so subclasses must keep it current.
		/// </summary>
		public abstract void BeginTransaction();

		public abstract void Rollback();
		public abstract void Commit();

		public abstract void RunInTransaction(Action action);

		public abstract int InsertAll(System.Collections.IEnumerable objects);

		public abstract int Insert(object obj);
		public abstract int Insert(string tableName, object obj);
		public abstract int Insert(object obj, Type objType);
		public abstract int Insert(object obj, string extra);

		public abstract int Insert(object obj, string extra, Type objType);

		public abstract int InsertOrReplace(object obj);

		public abstract int Update(object obj);

		public abstract int Update(object obj, Type objType);
		/// <summary>
		/// The tableName overloads let an object be written to a table other than the one named
		/// after its type.
		/// </summary>
		public abstract int Update(object obj, Type objType, string tableName);

		public abstract int Delete<T>(T obj);
		public abstract int DeleteAll<T>(string tablename);

		public abstract void Close();
	}
}
