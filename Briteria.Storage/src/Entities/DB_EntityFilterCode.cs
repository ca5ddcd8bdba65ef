/*
 * Maps an EntityFilterCode row that ties an entity id and type to its NFC and QR code strings,
 * with a description and a dirty flag.
 */
using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("EntityFilterCode")]
    public class DB_EntityFilterCode
    {
        /// <summary>
        /// Stored in _id and assigned by SQLite on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Column("_id")]
        public int EntityFilterCodeId { get; set; }

        public int EntityId { get; set; }

        public string Description { get; set; }

        public QrCodeEntityType EntityType { get; set; }

        public string NFC { get; set; }

        public string QRCODE { get; set; }

        public bool Dirty { get; set; } = false;

        [LastModify]
        public DateTime LastModify { get; set; }
    }
}
