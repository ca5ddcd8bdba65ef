/*
 * Maps the WritingComand SQLite table, storing a command's type, its bytes and any returned error.
 */
using System;
using SQLite;

namespace Briteria.Storage.Entities {

    [Table("WritingComand")]
    public class DB_WritingComand {
        /// <summary>
        /// The timestamp is the key, so two commands stored with the same DateTime collide.
        /// </summary>
        [PrimaryKey]
        public DateTime TimeStamp { get; set; }
        public string CommandType { get; set; }
        public byte[] Command { get; set; }
        public bool ErrorReturned { get; set; }
        public string ErrorMessage { get; set; }
    }
}
