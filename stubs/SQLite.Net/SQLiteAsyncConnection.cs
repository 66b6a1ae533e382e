// Stands in for SQLite.Net-PCL's SQLite.Net.Async.SQLiteAsyncConnection: runs each call on a worker thread,
// one after another in the order they were made, on SQLite.Net.SQLiteConnection (sqlite-net-pcl's connection).
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace SQLite.Net.Async
{
    public class SQLiteAsyncConnection
    {
        private readonly object _gate = new object();
        private readonly SQLiteConnection _conn;
        private Task _tail = Task.CompletedTask;

        public SQLiteAsyncConnection(string databasePath)
        {
            _conn = new SQLiteConnection(databasePath);
        }

        // A cancelled token cancels the call if it has not started; later calls still wait for earlier ones.
        internal Task<TResult> Run<TResult>(Func<SQLiteConnection, TResult> work, CancellationToken ct)
        {
            lock (_gate)
            {
                var task = _tail.ContinueWith(_ => work(_conn), ct,
                    TaskContinuationOptions.LazyCancellation, TaskScheduler.Default);
                _tail = task;
                return task;
            }
        }

        public Task CreateTableAsync<T>()
        {
            return Run(c => c.CreateTable(c.Map(typeof(T)).MappedType), CancellationToken.None);
        }

        public AsyncTableQuery<T> Table<T>()
        {
            return new AsyncTableQuery<T>(this, new List<Expression>());
        }

        public Task<int> InsertAsync(object obj, CancellationToken ct)
        {
            return Run(c => c.Insert(obj, c.Map(obj.GetType()).MappedType), ct);
        }

        public Task<int> UpdateAsync(object obj, CancellationToken ct)
        {
            return Run(c => c.Update(obj, c.Map(obj.GetType()).MappedType), ct);
        }

        public Task<int> DeleteAsync<T>(object primaryKey, CancellationToken ct)
        {
            return Run(c => c.Delete(primaryKey, c.Map(typeof(T))), ct);
        }

        public Task<int> DeleteAllAsync<T>(CancellationToken ct)
        {
            return Run(c => c.DeleteAll(c.Map(typeof(T))), ct);
        }
    }
}
