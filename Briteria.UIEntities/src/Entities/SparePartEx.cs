/*
 * Serializable spare part with a table reference, a linked data file's id, name and path, and
 * flags for whether that file was downloaded or is missing remotely or locally. It also holds a
 * tool list, created in the constructor and never replaced.
 */
using System;
using System.Collections.Generic;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class SparePartEx
    {
        public SparePartEx()
        {
            Tools = new List<SparePartToolEx>();
        }

        public int SparePartId { get; set; }
        public string SP_TabRef { get; set; }
        public int FileDataId { get; set; }
        public string Filename { get; set; }
        public string FilePath { get; set; }
        public bool FileDownloaded { get; set; }
        public bool FileNotFoundRemote { get; set; }
        public bool FileNotFoundLocal { get; set; }

        public List<SparePartToolEx> Tools { get; private set; }

    }
}
