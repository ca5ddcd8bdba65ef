using System;
using Briteria.Storage;
using rides.protocol;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("Discussion")]
    public class DB_Discussion
    {
        /// <summary>
        /// Server-assigned key; no AutoIncrement.
        /// </summary>
        [PrimaryKey]
        public int DiscussionId { get; set; }

        public int DiscussionCreator_UserId { get; set; }

        public string DiscussionObject { get; set; }

        public DateTime StartDate { get; set; }

        /// <summary>
        /// Stored through the SQLite library's own enum mapping, unlike the int-backed State
        /// pattern in other tables.
        /// </summary>
        public DiscussionType DiscussionType { get; set; }    //Task /Notification

        //Notification Status to feel in the items of the feedList received has response from server
        public bool AreThereAnyMessageNotRead { get; set; }

        public int DiscussionReceiver_DiscussionReceiverId { get; set; }
    }
}
