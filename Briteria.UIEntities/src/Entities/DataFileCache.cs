/*
 * Serializable cache entry for a ride's file: ride and file ids, local path and name, upload and
 * last modify times, size as a long, and a ConstContent file type.
 */
using Briteria.UIEntities.Enums;
using Briteria.UIEntities.Entities.Enum;
using System;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class DataFileCache
    {
        public int rideId { get; set; }
        public int fileId { get; set; }
        public string filePath { get; set; }
        public string fileName { get; set; }
        public DateTime uploadDate { get; set; }
        public long size { get; set; }
        public DateTime LastModify { get; set; }
        public ConstContent fileType { get; set; }
    }
}
