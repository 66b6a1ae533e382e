/*
 * Business-layer facade over DBRepository for chat tables, messages, contacts, chat-list history
 * rows, emoticons and settings. Each method forwards to the static repository that the constructor
 * sets, so a DBManager must be constructed before any call. SetAllMessageSeen is the one method
 * that combines repository calls itself: it reads unseen messages and updates each one. Messages
 * live in per-chat tables named by the caller, so tableName must name a table made by
 * CreateChatTable or created at startup from the history rows.
 */
using Gem.SQLite.DAL;
using System;
using System.Collections.Generic;

namespace Gem.SQLite.BL.Managers
{
	/// <summary>
	/// Database manager.
	/// </summary>
	public class DBManager
	{
		/// <summary>
		/// The _repository.
		/// </summary>
		public static DBRepository _repository;

		/// <summary>
		/// Initializes a new instance of the <see cref="DBManager"/> class.
		/// </summary>
		/// <param name="repository">Repository.</param>
		public DBManager(DBRepository repository)
		{
			// _repository is static, so this assignment replaces the repository for every
			// DBManager instance, and the last one constructed wins.
			_repository = repository;
		}

		public void CreateChatTable(string tableName)
		{
			_repository.CreateChatTable(tableName);
		}

		public void DeleteChatTable(string tableName)
		{
			_repository.DeleteChatTable(tableName);
		}

		/// <summary>
		/// lastRowId is passed through as a row offset, not an Id; see TaskDatabase.GetChatHistory.
		/// </summary>
		public List<Message> GetChatHistory(string tableName, int lastRowId, int count)
		{
			return _repository.GetChatHistory(tableName, lastRowId, count);
		}

		public List<Message> GetChatHistoryUnseen(string tableName)
		{
			return _repository.GetChatHistoryUnseen(tableName);
		}

		public int InsertMessage(Message message, string tableName)
		{
			return _repository.InsertMessage(message, tableName);
		}

		public bool CheckMessage(Message message, string tableName)
		{
			return _repository.CheckMessage(message, tableName);
		}

		public void UpdateMessage(Message message, string tableName = null)
		{
			_repository.UpdateMessage(message, tableName);
		}

		/// <summary>
		/// Rows are matched by Text and Stamp, so every row that shares both values is removed.
		/// </summary>
		public void DeleteMessage(Message message, string tableName)
		{
			_repository.DeleteMessage(message, tableName);
		}

		/// <summary>
		/// Loads every unseen row, sets Seen on each in memory and writes it back with one update
		/// per row; group and one-to-one chats take the same call.
		/// </summary>
		public void SetAllMessageSeen(string tableName, Enums.ChatType chatType)
		{
			var messages = _repository.GetChatHistoryUnseen(tableName);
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

		/// <summary>
		/// Returns one tuple per input table, in input order, pairing the table name and chat type
		/// with that table's Sending-status messages.
		/// </summary>
		public List<Tuple<string, Enums.ChatType, List<Message>>> GetNotSentMessages(List<Tuple<string, Enums.ChatType>> tables)
		{
			return _repository.GetNotSentMessages(tables);
		}

		public List<Contact> GetBookmarkedUsers()
		{
			return _repository.GetBookmarkedUsers();
		}

		public void AddUser(Contact user)
		{
			_repository.AddUser(user);
		}

		public void UpdateUser(Contact user)
		{
			_repository.UpdateUser(user);
		}

		public List<Contact> GetUsers()
		{
			return _repository.GetUsers();
		}

		/// <summary>
		/// The value is matched against the Phone column of Users; no match gives null.
		/// </summary>
		public Contact GetUser(string userName)
		{
			return _repository.GetUser(userName);
		}

		public List<string> GetUsersPhones()
		{
			return _repository.GetUsersPhones();
		}

		public List<History> GetChatHistoryTable()
		{
			return _repository.GetChatHistoryTable();
		}

		public void AddChatHistory(History history)
		{
			_repository.AddChatHistory(history);
		}

		public void UpdateHistoryItem(Gem.SQLite.BL.History history)
		{
			_repository.UpdateHistoryItem(history);
		}

		public void DeleteChat(Gem.SQLite.BL.History history)
		{
			_repository.DeleteChat(history);
		}

		public void CleanDatabase()
		{
			_repository.CleanDatabase();
		}

		public List<Emoticon> GetEmoticons()
		{
			return _repository.GetEmoticons();
		}

		public void AddEmoticon(Emoticon emoticon)
		{
			_repository.AddEmoticon(emoticon);
		}

		public void DeleteEmoticon(string emoticon)
		{
			_repository.DeleteEmoticon(emoticon);
		}

		public void DeleteEmoticon(Emoticon emoticon)
		{
			_repository.DeleteEmoticon(emoticon);
		}

		#region AppSettings

		/// <summary>
		/// If several rows share the key, the last row the query returns is used; no row gives
		/// null.
		/// </summary>
		public Setting GetSetting(string key)
		{
			return _repository.GetSetting(key);
		}

		public void InsertOrUpdateSetting(Setting setting)
		{
			_repository.InsertOrUpdateSetting(setting);
		}

		#endregion
	}
}
