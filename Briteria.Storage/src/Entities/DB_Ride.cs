/*
 * Maps a Ride row with name, description, root category id, and LastModify and Version values,
 * keyed by a non-generated ride id.
 */
using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("Ride")]
    public class DB_Ride
    {
        [PrimaryKey]
        public int RideId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int RootCategoryId { get; set; }

        [LastModify]
        public DateTime LastModify { get; set; }

        public int Version { get; set; }

    }
}
