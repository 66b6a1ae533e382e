/*
 * Tests the app's SQLite message store as the app assembles it: a Connection to a temporary .db3
 * file, wrapped by DBRepository and then by DBManager. xUnit builds a new instance for each test,
 * so each test opens its own Guid-named file and Dispose removes it. Add inserts messages whose
 * JabberId and Stamp both come from a minute offset, so the assertions can rebuild the expected
 * values. The tests cover per-chat message tables, the chat list, users, emoticons, settings,
 * CleanDatabase and reopening the file.
 */
using Gem.SQLite.BL;
using Gem.SQLite.BL.Managers;
using Gem.SQLite.DAL;
using Gem.SQLite.DL;
using Gem.SQLite.DL.SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Gem.Tests
{
	// DBManager keeps its repository in a static field: no other test may swap it meanwhile.
	[CollectionDefinition("Database", DisableParallelization = true)]
	public class DatabaseCollection
	{
	}

	[Collection("Database")]
	public class DatabaseTests : IDisposable
	{
		/// <summary>
		/// One value plays three roles: a 1:1 chat's table name, the peer's sender id and a user's
		/// phone. Group gives a second table, so tests can show that operations stay within one
		/// table.
		/// </summary>
		private const string Chat = "15551234567";
		private const string Group = "7f3c2a9e-group";
		/// <summary>
		/// Fixed base time; every stamp is Start plus whole minutes.
		/// </summary>
		private static readonly DateTime Start = new DateTime(2015, 3, 1, 12, 0, 0);

		/// <summary>
		/// A new file per instance, so no test sees rows left by another.
		/// </summary>
		private readonly string path = Path.Combine(Path.GetTempPath(), "gem-" + Guid.NewGuid() + ".db3");
		private Connection connection;
		private DBManager db;

		public DatabaseTests()
		{
			Open();
		}

		public void Dispose()
		{
			// The connection is closed before the file is deleted, so the file is no longer held
			// open.
			connection.Dispose();
			File.Delete(path);
		}

		// As the app joins them: SqliteAndroid's Connection under DBRepository under DBManager.
		private void Open()
		{
			connection = new Connection(path);
			db = new DBManager(new DBRepository(connection, string.Empty));
		}

		/// <summary>
		/// JabberId is the table name plus the minute, so Add(Chat, 2, ...) gives "155512345672"
		/// with Stamp 12:02. Messages default to unseen with status Sent.
		/// </summary>
		private Message Add(string table, int minute, string sender, bool seen = false, Enums.MessageStatus status = Enums.MessageStatus.Sent)
		{
			var message = new Message { JabberId = table + minute, Sender = sender, Text = "hi", Stamp = Start.AddMinutes(minute), Seen = seen, Status = status };
			db.InsertMessage(message, table);
			return message;
		}

		[Fact]
		public void ChatMessagesAreStoredPagedNewestFirstAndFound()
		{
			db.CreateChatTable(Chat);
			var first = Add(Chat, 0, Chat, status: Enums.MessageStatus.Sending);
			Add(Chat, 1, "me", seen: true);
			Add(Chat, 2, Chat);

			Assert.True(first.Id > 0);
			// Offset 0, count 2 returns the newest messages first (minutes 2, 1). Offset 2 then
			// returns only minute 0.
			var page = db.GetChatHistory(Chat, 0, 2);
			Assert.Equal(new[] { Start.AddMinutes(2), Start.AddMinutes(1) }, page.Select(m => m.Stamp));
			var rest = db.GetChatHistory(Chat, 2, 2).Single();
			Assert.Equal(first.Id, rest.Id);
			Assert.Equal(Enums.MessageStatus.Sending, rest.Status);
			Assert.Equal(first.JabberId, rest.JabberId);
			// Minutes 0 and 2 are unseen; minute 1 was added with seen set, so the count is 2.
			Assert.Equal(2, db.GetChatHistoryUnseen(Chat).Count);
			Assert.True(db.CheckMessage(new Message { JabberId = first.JabberId }, Chat));
			Assert.False(db.CheckMessage(new Message { JabberId = "other" }, Chat));
			// DBRepository does not pass GetLastChatMessage on, so it is asked of TaskDatabase on the same connection.
			var tasks = new TaskDatabase(connection, path);
			// The second argument skips newer messages: 0 returns minute 2 and 1 returns minute 1.
			Assert.Equal(Start.AddMinutes(2), tasks.GetLastChatMessage(Chat, 0).Stamp);
			Assert.Equal(Start.AddMinutes(1), tasks.GetLastChatMessage(Chat, 1).Stamp);
		}

		[Fact]
		public void SeenAndNotSentAreTrackedPerChatTable()
		{
			db.CreateChatTable(Chat);
			db.CreateChatTable(Group);
			Add(Chat, 0, Chat, status: Enums.MessageStatus.Sending);
			Add(Group, 0, "someone", status: Enums.MessageStatus.Sending);
			Add(Group, 1, "someone else", status: Enums.MessageStatus.Sending);
			Add(Group, 2, "me", seen: true, status: Enums.MessageStatus.Delivered);

			// Each table is marked with its own chat type; both unseen lists must then be empty.
			db.SetAllMessageSeen(Chat, Enums.ChatType.Chat);
			db.SetAllMessageSeen(Group, Enums.ChatType.GroupChat);

			Assert.Empty(db.GetChatHistoryUnseen(Chat));
			Assert.Empty(db.GetChatHistoryUnseen(Group));
			// Results come in the order of the given list. Chat has 1 Sending message. Group has
			// 2, because its Delivered one is left out. Each tuple also keeps its chat type.
			var notSent = db.GetNotSentMessages(new List<Tuple<string, Enums.ChatType>> { Tuple.Create(Chat, Enums.ChatType.Chat), Tuple.Create(Group, Enums.ChatType.GroupChat) });
			Assert.Equal(new[] { 1, 2 }, notSent.Select(t => t.Item3.Count));
			Assert.Equal(Enums.ChatType.GroupChat, notSent[1].Item2);
		}

		[Fact]
		public void MessagesAreDeletedOneByTextAndStampOrAllPerTable()
		{
			db.CreateChatTable(Chat);
			db.CreateChatTable(Group);
			var gone = Add(Chat, 0, Chat);
			Add(Chat, 1, Chat);
			Add(Group, 0, "someone");

			// Both rows have the text "hi", so only the stamp tells them apart; minute 1 must
			// remain.
			db.DeleteMessage(gone, Chat);
			Assert.Equal(Start.AddMinutes(1), db.GetChatHistory(Chat, 0, 10).Single().Stamp);

			// Reading a dropped table gives an empty history, and the Group table is left as it
			// was.
			db.DeleteChatTable(Chat);
			Assert.Empty(db.GetChatHistory(Chat, 0, 10));
			Assert.Single(db.GetChatHistory(Group, 0, 10));
		}

		[Fact]
		public void ChatListIsAddedUpdatedListedAndDeleted()
		{
			var chat = new History { Receiver = Chat, DisplayName = "Bob", Type = Enums.ChatType.Chat, LastMessageDate = Start };
			var group = new History { Receiver = Group, DisplayName = "Team", Type = Enums.ChatType.GroupChat };
			db.AddChatHistory(chat);
			db.AddChatHistory(group);
			chat.DisplayName = "Bobby";
			// The update finds the row by the Id that AddChatHistory wrote into chat.
			// LastMessageDate must come back unchanged.
			db.UpdateHistoryItem(chat);
			db.DeleteChat(group);

			var list = db.GetChatHistoryTable().Single();
			Assert.Equal(chat.Id, list.Id);
			Assert.Equal("Bobby", list.DisplayName);
			Assert.Equal(Start, list.LastMessageDate);
		}

		[Fact]
		public void UsersAreReplacedUpdatedAndFound()
		{
			db.AddUser(new Contact { Id = 7, Phone = Chat, Nickname = "old" });
			// A second AddUser with Id 7 replaces the first, so there are two users, not three,
			// and the phones keep insertion order.
			db.AddUser(new Contact { Id = 7, Phone = Chat, Nickname = "Bob" });
			db.AddUser(new Contact { Id = 8, Phone = "15550000000", Nickname = "Ann" });
			var bob = db.GetUser(Chat);
			bob.IsInBookmark = true;
			db.UpdateUser(bob);

			Assert.Equal("Bob", db.GetUser(Chat).Nickname);
			Assert.Equal(new[] { Chat }, db.GetBookmarkedUsers().Select(u => u.Phone));
			Assert.Equal(new[] { Chat, "15550000000" }, db.GetUsersPhones());
		}

		[Fact]
		public void EmoticonsAreListedAndDeletedByPathOrId()
		{
			var emoticons = new[] { "a.png", "b.png", "c.png" }.Select(p => new Emoticon { Path = p }).ToList();
			emoticons.ForEach(db.AddEmoticon);

			db.DeleteEmoticon("a.png");
			// This removes c.png by object, which works only if AddEmoticon filled in its id.
			db.DeleteEmoticon(emoticons[2]);

			Assert.Equal(new[] { "b.png" }, db.GetEmoticons().Select(e => e.Path));
		}

		[Fact]
		public void SettingsAreInsertedOrUpdatedByKey()
		{
			db.InsertOrUpdateSetting(new Setting { Key = "token", Value = "t1" });
			db.InsertOrUpdateSetting(new Setting { Key = "login", Value = "bob" });
			var token = db.GetSetting("token");
			token.Value = "t2";
			db.InsertOrUpdateSetting(token);

			Assert.Equal("t2", db.GetSetting("token").Value);
			Assert.Equal("bob", db.GetSetting("login").Value);
			// A missing key returns null.
			Assert.Null(db.GetSetting("none"));
		}

		[Fact]
		public void CleanDatabaseEmptiesUsersChatsAndEmoticons()
		{
			db.CreateChatTable(Chat);
			db.AddChatHistory(new History { Receiver = Chat });
			Add(Chat, 0, Chat);
			db.AddUser(new Contact { Id = 1, Phone = Chat });
			db.AddEmoticon(new Emoticon { Path = "a.png" });

			db.CleanDatabase();

			Assert.Empty(db.GetChatHistory(Chat, 0, 10));
			Assert.Empty(db.GetChatHistoryTable());
			Assert.Empty(db.GetUsers());
			Assert.Empty(db.GetEmoticons());
		}

		[Fact]
		public void DataSurvivesReopeningTheFile()
		{
			db.CreateChatTable(Group);
			db.AddChatHistory(new History { Receiver = Group, Type = Enums.ChatType.GroupChat });
			Add(Group, 3, "someone");
			db.AddUser(new Contact { Id = 1, Phone = Chat });
			// The connection is closed and Open builds a new one on the same path, so the
			// assertions read only what reached the file.
			connection.Dispose();

			Open();

			Assert.Equal(Start.AddMinutes(3), db.GetChatHistory(Group, 0, 10).Single().Stamp);
			Assert.Equal(Enums.ChatType.GroupChat, db.GetChatHistoryTable().Single().Type);
			Assert.Equal(Chat, db.GetUser(Chat).Phone);
		}
	}
}
