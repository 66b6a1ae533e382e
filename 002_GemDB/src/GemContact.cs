/*
 * Maps a SQLite row for a contact: links to a phonebook entry and a profile, phone details, names,
 * a flag, and avatar URIs with their image bytes stored as blobs.
 */
using System;
using SQLite.Net.Attributes;

namespace Gem.DB
{
    public class GemContact: IDBEntity
    {
        /// <summary>
        /// Zero until the row is inserted; SQLite then assigns the key, which GemDB.SaveItem relies
        /// on.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int ID { get; set; }
        public int PhonebookId { get; set; }
        public int ProfileId { get; set; }
        public string Phone { get; set; }
        public string PhoneType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Boolean IsGem { get; set; }
        public String SmallAvatarUri { get; set; }
        public byte[] SmallAvatar {
            get; set;
        }
        public String BigAvatarUri { get; set; }
        public int BigAvatarId { get; set; }
        public byte[] PhonebookAvatar {
            get; set;
        }        
    }
}
