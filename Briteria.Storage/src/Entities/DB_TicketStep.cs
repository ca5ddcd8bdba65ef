/*
 * Maps a TicketStep row: one step of a ticket with descriptions, order index, picture requirement,
 * and local ids and token.
 */
using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("TicketStep")]
    public class DB_TicketStep
    {
        /// <summary>
        /// Local key in _id, assigned on insert and separate from TicketStepId.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Column("_id")]
        public int? Id { get; set; }

        public int TicketId { get; set; }

        public int TicketStepId { get; set; }

        public string ShortDescr { get; set; }

        public string LongDescr { get; set; }

        public int Index { get; set; }

        public bool PictureRequired { get; set; }

        // local token
        public Guid? LocalToken { get; set; }

        public int? LocalTicketId { get; set; }

        public int? LocalTicketStepId { get; set; }
    }
}
