/*
 * Maps the User SQLite table, storing login fields, names, a profile, an attachment id and a
 * last-modified time, and derives a display name that is not stored.
 */
using System;
using SQLite;

namespace Briteria.Storage.Entities {

    [Table("User")]
    public class DB_User {
        [PrimaryKey]
        public int UserId { get; set; }

        public string Username { get; set; }
        public string Password { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public rides.protocol.UserProfile UserProfile { get; set; }

        public int AttachmentId { get; set; }

        [LastModify]
        public DateTime LastModify { get; set; }

        /// <summary>
        /// Ignore keeps this computed property out of the table's columns.
        /// </summary>
        [Ignore]
        public string FullName {
            get {
                // A blank or whitespace first name yields the last name alone; FirstName "A" and
                // LastName "B" give "A B", while a null LastName with FirstName "A" gives "A "
                // with a trailing space.
                if(string.IsNullOrWhiteSpace(FirstName))
                    return LastName;
                else
                    return FirstName + " " + LastName;
            }
        }
    }
}
