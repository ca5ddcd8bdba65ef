/*
 * Maps a Ticket row: descriptions, notes, creation date, creator, type, urgency, and an optional
 * ride and category. Local fields cover upload, token, version and local id.
 */
using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("Ticket")]
    public class DB_Ticket
    {
        [PrimaryKey]
        [Indexed]
        public int TicketId { get; set; }

        public string ShortDescr { get; set; }

        public string LongDescr { get; set; }

        public string Notes { get; set; }

        public DateTime CreationUtcDate { get; set; }

        public int ActivityCreatorUserId { get; set; }

        public int ActivityTypeId { get; set; }

        public int UrgencyCodeId { get; set; }

        /// <summary>
        /// RideId and CategoryId default to null, so a ticket need not name a ride or category.
        /// </summary>
        public int? RideId { get; set; } = null;

        public int? CategoryId { get; set; } = null;

        #region local_fields 
        /// <summary>
        /// ToUpload starts false on new instances.
        /// </summary>
        public bool ToUpload { get; set; } = false;

        // local token
        public Guid? LocalToken { get; set; } = null;


        public int Version { get; set; }

        [LastModify]
        public DateTime? LastModify { get; set; }

        public int? LocalTicketId { get; set; }
        #endregion

        
    }
}
