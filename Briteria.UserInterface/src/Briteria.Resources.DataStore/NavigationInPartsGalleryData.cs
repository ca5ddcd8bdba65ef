/*
 * A tree node for a parts gallery: each node carries file fields and a folder list of child nodes
 * of its own type, created empty, so a new node is a leaf until children are added.
 */
using System;
using System.Collections.Generic;

namespace Briteria.Resources.DataStore
{
    class NavigationInPartsGalleryData:Java.Lang.Object
    {
        public List<NavigationInPartsGalleryData> folder;
        public int fileID { get; set; } //for download
        public string fileType { get; set; } //for access
        public string fileName { get; set; }
        public string filePath { get; set; }

        public NavigationInPartsGalleryData()
        {
            this.folder= new List<NavigationInPartsGalleryData>();
        }
    }
}
