/*
 * Maps a Category row with a description, an optional root category id, a removed flag, and
 * LastModify and Version values.
 */
using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("Category")]
    public class DB_Category
    {
        [PrimaryKey]
        public int CategoryId { get; set; }
        public string Description { get; set; }

        public int? RootCategoryId { get; set; }
        public bool Removed { get; set; }

        [LastModify]
        public DateTime LastModify { get; set; }

        public int Version { get; set; }
    }
}
