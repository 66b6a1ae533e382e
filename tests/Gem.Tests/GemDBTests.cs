/*
 * Tests GemDB's generic async store over an in-memory SQLite.Net connection. xUnit builds a fresh
 * instance per test, so each test starts empty. The tests check that SaveItem inserts and then
 * updates by ID, that range saves and ID lookups agree, that deletes and ClearTable touch only
 * their own table, and that a cancelled token stops a save.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gem.DB;
using SQLite.Net.Async;
using Xunit;

namespace Gem.Tests
{
	public class GemDBTests
	{
		private readonly GemDB _db = new GemDB(new SQLiteAsyncConnection(":memory:"));
		private readonly CancellationToken _ct = CancellationToken.None;

		[Fact]
		public async Task SaveItemInsertsNewContactWritesItsIdThenUpdatesInPlace()
		{
			var contact = new GemContact { Phone = "15551234567", FirstName = "Bob", IsGem = true, SmallAvatar = new byte[] { 1, 2 } };

			// The returned id is also written into contact.ID. Saving again with that ID updates
			// the same row and keeps a single row.
			var id = await _db.SaveItem(contact, _ct);
			Assert.NotEqual(0, id);
			Assert.Equal(id, contact.ID);

			contact.FirstName = "Robert";
			Assert.Equal(id, await _db.SaveItem(contact, _ct));

			var stored = Assert.Single(await _db.GetItems<GemContact>(_ct));
			Assert.Equal(id, stored.ID);
			Assert.Equal("Robert", stored.FirstName);
			Assert.True(stored.IsGem);
			Assert.Equal(new byte[] { 1, 2 }, stored.SmallAvatar);
		}

		[Fact]
		public async Task SaveRangeItemsThenGetItemFindsEachById()
		{
			var items = await _db.SaveRangeItems(new[] { new GemContactData { AvatarUri = "a" }, new GemContactData { AvatarUri = "b" } }, _ct);

			Assert.NotEqual(items[0].ID, items[1].ID);
			Assert.Equal("b", (await _db.GetItem<GemContactData>(items[1].ID, _ct)).AvatarUri);
			Assert.Equal(new[] { "a", "b" }, (await _db.GetItems<GemContactData>(_ct)).Select(d => d.AvatarUri));
			// An ID with no row returns null rather than throwing.
			Assert.Null(await _db.GetItem<GemContactData>(99, _ct));
		}

		[Fact]
		public async Task DeleteItemRemovesOneAndClearTableEmptiesOnlyItsTable()
		{
			var items = await _db.SaveRangeItems(new[] { new GemContact { Phone = "1" }, new GemContact { Phone = "2" }, new GemContact { Phone = "3" } }, _ct);
			await _db.SaveItem(new GemContactData { AvatarUri = "a" }, _ct);

			// Returns the number of rows removed.
			Assert.Equal(1, await _db.DeleteItem<GemContact>(items[0].ID, _ct));
			Assert.Equal(new[] { "2", "3" }, (await _db.GetItems<GemContact>(_ct)).Select(c => c.Phone));

			await _db.ClearTable<GemContact>(_ct);
			Assert.Empty(await _db.GetItems<GemContact>(_ct));
			Assert.Single(await _db.GetItems<GemContactData>(_ct));
		}

		[Fact]
		public async Task CancelledTokenCancelsTheCall()
		{
			// The token is already cancelled, so the save throws and nothing is stored.
			await Assert.ThrowsAnyAsync<OperationCanceledException>(() => _db.SaveItem(new GemContact { Phone = "1" }, new CancellationToken(true)));
			Assert.Empty(await _db.GetItems<GemContact>(_ct));
		}
	}
}
