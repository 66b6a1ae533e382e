/*
 * Maps a SQLite row that pairs an avatar URI with its image bytes under an auto-assigned key.
 */
using System;
using SQLite.Net.Attributes;

namespace Gem.DB
{
    public class GemContactData : IDBEntity
    {
        [AutoIncrement, PrimaryKey]
        public int ID { get; set; }
        public String AvatarUri { get; set; }
        public byte[] Avatar
        {
            get; set;
        }
    }
}
