/*
 * Wraps one async SQLite connection with generic read, save and delete calls for any IDBEntity
 * type, keyed by its integer ID. The constructor blocks until both contact tables exist, so later
 * calls can assume they are there. SaveItem picks insert or update from the ID, and SaveRangeItems
 * passes each array element through it in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SQLite.Net;
using SQLite.Net.Async;

namespace Gem.DB
{
    public class GemDB
    {
        private static readonly object _locker = new object();
        readonly SQLiteAsyncConnection _database;

        public GemDB(SQLiteAsyncConnection conn)
        {
            _database = conn;
            _database.CreateTableAsync<GemContact>().Wait();
            _database.CreateTableAsync<GemContactData>().Wait();
        }

        public Task<List<T>> GetItems<T>(CancellationToken ct)
            where T : class, IDBEntity
        {
            return _database.Table<T>().ToListAsync(ct);
        }

        public Task<T> GetItem<T>(int id, CancellationToken ct)
            where T : class, IDBEntity
        {
            return _database.Table<T>().Where(it => it.ID == id).FirstOrDefaultAsync(ct);
        }

        public async Task<int> SaveItem<T>(T item, CancellationToken ct) where T : IDBEntity
        {
            // A zero ID marks an entity that has not been saved yet; any other value is updated as
            // an existing row.
            if (item.ID != 0)
            {
                await _database.UpdateAsync(item, ct);
                return item.ID;
            }
            else
            {
                await _database.InsertAsync(item, ct);
                // The insert writes the generated key back into item.ID, so a new item comes back
                // with its assigned key, not 0.
                return item.ID;
            }
        }

        public async Task<T[]> SaveRangeItems<T>(T[] items, CancellationToken ct) where T : IDBEntity
        {
            foreach (var item in items)
            {
                item.ID = await SaveItem(item, ct);
            }
            return items;
        }

        public Task<int> DeleteItem<T>(int id, CancellationToken ct) where T : IDBEntity, new()
        {
            // Deletes by primary key; the result is the number of rows removed, or 0 if none
            // matched.
            return _database.DeleteAsync<T>(id, ct);
        }

        public Task ClearTable<T>(CancellationToken ct) where T : IDBEntity, new()
        {
            return _database.DeleteAllAsync<T>(ct);
        }
    }
}
