/*
 * Maps a row of the ActivityPartecipation table: one user's entry for a scheduled activity on a
 * date, with time, travel, extra hours, kilometres, receipt and vehicle.
 */
using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("ActivityPartecipation")]
    public class DB_ActivityPartecipation
    {
        /// <summary>
        /// Local key stored in _id and assigned on insert, distinct from ActivityPartecipationId.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Column("_id")]
        public int? Id { get; set; }

        public int ActivityPartecipationId { get; set; }

        public int ScheduledActivityId { get; set; }

        public int UserId { get; set; }

        /// <summary>
        /// Hour, Minute and the travel, extra-hour and km fields default to null, so an entry can
        /// leave any of them unset.
        /// </summary>
        public int? Hour { get; set; } = null;

        public int? Minute { get; set; } = null;

        public string Note { get; set; }

        public DateTime Date { get; set; }

        public int? TravelGoingHour { get; set; } = null;

        public int? TravelReturnHour { get; set; } = null;

        public int? HourExtra { get; set; } = null;

        public int? Km { get; set; } = null;

        public string Receipt { get; set; } = null;

        public string Vehicle { get; set; } = null;


        public bool Dirty { get; set; } = false;

        public int Version { get; set; }

        [LastModify]
        public DateTime? LastModify { get; set; }
        
        public int? LocalScheduledActivityId { get; set; }

        public int? LocalActivityPartecipationId { get; set; }
    }
}
