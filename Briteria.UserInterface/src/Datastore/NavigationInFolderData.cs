/*
 * Holds one entry of a browsed folder tree: the item's ID, type, name and path, plus its child
 * entries in folder, which starts as an empty list.
 */
using System.Collections.Generic;
using Android.Content;

namespace Briteria.UserInterface.Datastore
{
    class NavigationInFolderData : Java.Lang.Object
    {
        public int fileID { get; set; }
        public List<NavigationInFolderData> folder;
        public string fileType { get; set; }
        public string fileName { get; set; }
        public string filePath { get; set; }

        public NavigationInFolderData() : base()
        {
            this.folder = new List<NavigationInFolderData>();
        }
    }
}
