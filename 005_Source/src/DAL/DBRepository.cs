/*
 * Data-access layer between DBManager and TaskDatabase. The constructor builds a TaskDatabase over
 * the given connection, which creates the fixed tables and a message table for each stored history
 * row, so the database is ready once this object exists. Most methods forward straight through;
 * GetUnseenMessagesCount, GetUsersPhones and SetAllMessageSeen build their results from other
 * calls.
 */
using Gem.SQLite.BL;
using Gem.SQLite.DL;
using Gem.SQLite.DL.SQLiteBase;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gem.SQLite.DAL
{
	public class DBRepository
	{
		private TaskDatabase db;
		protected static string dbLocation;

		public DBRepository(SQLiteConnection conn, string dbLocation)
		{
			db = new TaskDatabase(conn, dbLocation);
		}

		public void CreateChatTable(string tableName)
		{
			db.CreateChatTable(tableName);
		}

		public void DeleteChatTable(string tableName)
		{
			db.DeleteChatTable(tableName);
		}

		/// <summary>
		/// lastRowId is an offset into the newest-first ordering, not a row Id.
		/// </summary>
		public List<Message> GetChatHistory(string tableName, int lastRowId, int count)
		{
			return db.GetChatHistory(tableName, lastRowId, count);
		}

		public List<Message> GetChatHistoryUnseen(string tableName)
		{
			return db.GetChatHistoryUnseen(tableName);
		}

		public List<Tuple<string, Enums.ChatType, List<Message>>> GetNotSentMessages(List<Tuple<string, Enums.ChatType>> tables)
		{
			return db.GetNotSentMessages(tables);
		}

		public int InsertMessage(Message message, string tableName)
		{
			return db.InsertMessage(message, tableName);
		}

		public bool CheckMessage(Message message, string tableName)
		{
			return db.CheckMessage(message, tableName);
		}

		public void UpdateMessage(Message message, string tableName)
		{
			db.UpdateMessage(message, tableName);
		}

		public int GetUnseenMessagesCount(string tableName)
		{
			// Counts by loading every unseen row, so the cost grows with the number of unseen
			// messages.
			return GetChatHistoryUnseen(tableName).Count();
		}

		public void DeleteMessage(Message message, string tableName)
		{
			db.DeleteMessage(message, tableName);
		}

		public void SetAllMessageSeen(string tableName, Enums.ChatType chatType)
		{
			// Reads unseen rows directly from TaskDatabase, flags each one as seen and writes it
			// back one at a time through UpdateMessage; group and other chats take the same call.
			var messages = db.GetChatHistoryUnseen(tableName);
			foreach (var message in messages)
			{
				message.Seen = true;
				if (chatType == Enums.ChatType.GroupChat)
				{
					UpdateMessage(message, tableName);
				}
				else
				{
					UpdateMessage(message, tableName);
				}
			}
		}

		public List<Contact> GetBookmarkedUsers()
		{
			return db.GetBookmarkedUsers();
		}

		public void AddUser(Contact user)
		{
			db.AddUser(user);
		}

		public void UpdateUser(Contact user)
		{
			db.UpdateUser(user);
		}

		public List<Contact> GetUsers()
		{
			return db.GetUsers();
		}

		public Contact GetUser(string userName)
		{
			return db.GetUser(userName);
		}

		public List<string> GetUsersPhones()
		{
			// Returns the phones of all stored contacts in query order; a contact with no phone
			// yields a null entry.
			return GetUsers().Select(x => x.Phone).ToList();
		}

		public List<History> GetChatHistoryTable()
		{
			return db.GetChatHistoryTable();
		}

		/// <summary>
		/// Adds a History row; its Receiver also names a message table that TaskDatabase creates
		/// again on the next construction.
		/// </summary>
		public void AddChatHistory(History history)
		{
			db.AddChatHistory(history);
		}

		public void UpdateHistoryItem(History history)
		{
			db.UpdateHistoryItem(history);
		}

		public void DeleteChat(History history)
		{
			db.DeleteChat(history);
		}

		public void CleanDatabase()
		{
			db.CleanDatabase();
		}

		public List<Emoticon> GetEmoticons()
		{
			return db.GetEmoticons();
		}

		public void AddEmoticon(Emoticon emoticon)
		{
			db.AddEmoticon(emoticon);
		}

		public void DeleteEmoticon(string emoticon)
		{
			db.DeleteEmoticon(emoticon);
		}

		public void DeleteEmoticon(Emoticon emoticon)
		{
			db.DeleteEmoticon(emoticon);
		}

		#region Settings

		public Setting GetSetting(string key)
		{
			return db.GetSetting(key);
		}

		public void InsertOrUpdateSetting(Setting setting)
		{
			db.InsertOrUpdateSetting(setting);
		}
		#endregion
	}
}
