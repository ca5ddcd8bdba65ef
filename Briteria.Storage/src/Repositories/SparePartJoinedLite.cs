/*
 * Small holder for a last-modify time with an optional spare-part ID and an optional tool ID.
 */
using System;

namespace Briteria.Storage.Repositories
{
    public class SparePartJoinedLite
    {
        /// <summary>
        /// Each access builds a fresh instance with LastModify set to DateTime.MinValue and both
        /// IDs null.
        /// </summary>
        public static SparePartJoinedLite Empty => new SparePartJoinedLite { LastModify = DateTime.MinValue };

        public DateTime LastModify { get; set; }
        public int? SparePartId { get; set; }
        public int? ToolId { get; set; }

    }
}
