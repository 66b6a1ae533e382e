/*
 * Runs all the SQL over one SQLiteConnection: fixed tables for History, Users (Contact rows),
 * Emoticons and Setting, plus one Message table per chat, named by that chat's history Receiver.
 * Every public method takes the same static lock, so calls from all instances are serialized. Chat
 * table names are formatted into the SQL inside square brackets after EscapeTableName, while
 * values are bound as ? parameters. The constructor must run first, because it creates the tables
 * that the other methods query.
 */
using Gem.SQLite.BL;
using Gem.SQLite.DL.SQLiteBase;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Gem.SQLite.DL
{
	/// <summary>
	/// Task database.
	/// </summary>
	public class TaskDatabase
	{
		/// <summary>
		/// The database.
		/// </summary>
		private SQLiteConnection database;

		/// <summary>
		/// Static, so this lock is shared by every TaskDatabase instance, not only this one.
		/// </summary>
		private static object locker = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="TaskDatabase"/> class.
		/// </summary>
		/// <param name="conn">Connection.</param>
		public TaskDatabase(SQLiteConnection conn, string path)
		{
			database = conn;
			database.CreateTable<History>();
			database.CreateTable<Contact>("Users");
			database.CreateTable<Emoticon>("Emoticons");
			database.CreateTable<Setting>();

			// The History table must exist before this read; each row's Receiver names a chat
			// message table that is created here if it is missing.
			var histories = GetChatHistoryTable();

			foreach (var history in histories)
			{
				database.CreateTable<Message>(history.Receiver);
			}
		}

		/// <summary>
		/// Doubles each closing bracket so the name cannot end the [ ] quoting; for example, a]b
		/// becomes a]]b. Null stays null.
		/// </summary>
		private static string EscapeTableName(string tableName)
		{
			return tableName == null ? null : tableName.Replace("]", "]]");
		}

		public void CreateChatTable(string tableName)
		{
			lock (locker)
			{
				database.CreateTable<Message>(tableName);
			}
		}

		public int DeleteChatTable(string tableName)
		{
			lock (locker)
			{
				return database.DeleteAll<Message>(tableName);
			}
		}

		public List<Message> GetChatHistory(string tableName, int lastRowId, int count)
		{
			lock (locker)
			{
				// lastRowId is the LIMIT offset over newest-first Stamp order: lastRowId 20 and
				// count 10 return the 21st to 30th newest messages.
				return database.Query<Message>(string.Format("SELECT * FROM [{0}] order by Stamp desc limit {1}, {2}", EscapeTableName(tableName), lastRowId, count));
			}
		}

		public List<Message> GetChatHistoryUnseen(string tableName)
		{
			lock (locker)
			{
				// Seen is bound to false, so only rows not yet seen are returned.
				return database.Query<Message>(string.Format("SELECT * FROM [{0}] WHERE Seen = ?", EscapeTableName(tableName)), false);
			}
		}

		public List<Tuple<string, Enums.ChatType, List<Message>>> GetNotSentMessages(List<Tuple<string, Enums.ChatType>> tables)
		{
			lock (locker)
			{
				var result = new List<Tuple<string, Enums.ChatType, List<Message>>>();

				// Runs one query per table with Status bound to Sending; an empty input list gives
				// an empty result.
				foreach (var data in tables)
				{
					result.Add(new Tuple<string, Enums.ChatType, List<Message>>(
						data.Item1,
						data.Item2,
						database.Query<Message>(string.Format("SELECT * FROM [{0}] WHERE Status = ?", EscapeTableName(data.Item1)), Enums.MessageStatus.Sending)
						));
				}

				return result;
			}
		}

		public int InsertMessage(Message message, string tableName)
		{
			lock (locker)
			{
				return database.Insert(tableName, message);
			}
		}

		public bool CheckMessage(Message message, string tableName)
		{
			lock (locker)
			{
				// Existence check by JabberId only; it loads every matching row just to test
				// whether one exists.
				return database.Query<Message>(string.Format("SELECT * FROM [{0}] WHERE JabberId = ?", EscapeTableName(tableName)), message.JabberId).Count() > 0;
			}
		}

		public void UpdateMessage(Message message, string tableName)
		{
			lock (locker)
			{
				database.Update(message, typeof(Message), tableName);
			}
		}

		public Message GetLastChatMessage(string tableName, int lastRowId)
		{
			lock (locker)
			{
				// Orders newest by Id and skips lastRowId rows; only the first of up to ten
				// fetched rows is used.
				string sql = string.Format("select * from [{0}] order by Id desc limit 10 offset ?", EscapeTableName(tableName));
				var result = database.Query<Message>(sql, lastRowId);

				if (result.Count() > 0)
				{
					// Text holds the encoded payload; anything that is not valid MessageClass XML
					// decodes as Text, with the raw string as its body.
					var message = MessageUtil.Decode(result[0].Text);
					// Turns the returned message's Text into preview text: blank for the listed
					// media types, the body for Text, and unchanged for unlisted types such as
					// Video or Music. Only the in-memory object changes.
					switch (message.Type)
					{
						case Enums.MessageType.Image:
						case Enums.MessageType.GifImage:
						case Enums.MessageType.File:
						case Enums.MessageType.Sticker:
						case Enums.MessageType.Location:
						case Enums.MessageType.Secured:
						case Enums.MessageType.AnimatedSmile:
						case Enums.MessageType.VoiceMessage:
						case Enums.MessageType.Emoticons:
							result[0].Text = string.Empty;
							break;
						case Enums.MessageType.Text:
							if (message.Body != null)
							{
								result[0].Text = message.Body;
							}
							else
							{
								result[0].Text = string.Empty;
							}
							break;
					}
					return result[0];
				}

				// With no row at that offset, the result is a placeholder with empty text and
				// DateTime.MinValue, not null.
				return new Message { Text = string.Empty, Stamp = DateTime.MinValue };
			}
		}

		public void DeleteMessage(Message message, string tableName)
		{
			lock (locker)
			{
				// Matches on Text and Stamp rather than Id, so every row that shares both values
				// is deleted.
				database.Query<Message>(string.Format("DELETE FROM [{0}] WHERE Text = ? AND Stamp = ?", EscapeTableName(tableName)), message.Text, message.Stamp);
			}
		}

		public List<Contact> GetBookmarkedUsers()
		{
			lock (locker)
			{
				return database.Query<Contact>("SELECT * FROM [Users] WHERE IsInBookmark = ?", true);
			}
		}

		public void AddUser(Contact user)
		{
			lock (locker)
			{
				database.InsertOrReplace(user);
			}
		}

		public void UpdateUser(Contact user)
		{
			lock (locker)
			{
				database.Update(user, typeof(Contact), "Users");
			}
		}

		public List<Contact> GetUsers()
		{
			lock (locker)
			{
				return database.Query<Contact>("SELECT * FROM [Users]");
			}
		}

		public Contact GetUser(string userName)
		{
			lock (locker)
			{
				// The userName argument is compared with Phone; FirstOrDefault gives null when no
				// contact matches.
				return database.Query<Contact>("select * from [Users] WHERE Phone = ?", userName).FirstOrDefault();
			}
		}

		public List<History> GetChatHistoryTable()
		{
			lock (locker)
			{
				return database.Table<History>().ToList();
			}
		}
		public void AddChatHistory(History history)
		{
			lock (locker)
			{
				database.Insert(history);
			}
		}
		public void UpdateHistoryItem(History history)
		{
			lock (locker)
			{
				database.Update(history);
			}
		}

		public void DeleteChat(History history)
		{
			lock (locker)
			{
				database.Delete<History>(history);
			}
		}

		public void CleanDatabase()
		{
			lock (locker)
			{
				database.Query<Contact>("delete from Users");
				// History rows must be read before History is cleared below, because their
				// Receiver values name the chat tables to empty. Chat tables are emptied, not
				// dropped, and Setting rows are kept.
				var histories = database.Table<History>();

				foreach (var hisItem in histories)
				{
					database.Query<Message>(string.Format("delete from [{0}]", EscapeTableName(hisItem.Receiver)));
				}

				database.Query<History>("delete from [History]");
				database.Query<Emoticon>("delete from [Emoticons]");
			}
		}

		public List<Emoticon> GetEmoticons()
		{
			lock (locker)
			{
				return database.Table<Emoticon>().ToList();
			}
		}

		public void AddEmoticon(Emoticon emoticon)
		{
			lock (locker)
			{
				database.Insert("Emoticons", emoticon);
			}
		}

		public void DeleteEmoticon(string emoticon)
		{
			lock (locker)
			{
				database.Query<Emoticon>("DELETE FROM [Emoticons] WHERE Path = ?", emoticon);
			}
		}

		public void DeleteEmoticon(Emoticon emoticon)
		{
			lock (locker)
			{
				database.Query<Emoticon>("DELETE FROM [Emoticons] WHERE Id = ?", emoticon.Id);
			}
		}

		#region Settings

		public Setting GetSetting(string key)
		{
			lock (locker)
			{
				// If more than one row has the key, the last one returned wins; no row gives null.
				return database.Query<Setting>("SELECT * FROM [Setting] WHERE Key = ?", key).LastOrDefault();
			}
		}

		public void InsertOrUpdateSetting(Setting setting)
		{
			lock (locker)
			{
				database.InsertOrReplace(setting);
			}
		}
		#endregion
	}
}
