/*
 * Lists the direct subfolders of a root directory whose subtree holds a non-empty folder named
 * RRConstants.SparePartsFolderName, scanning the file system once in the constructor. Each row
 * shows the folder's last path segment. A row whose folder directly contains the spare-parts
 * folder opens SparePartsGallery with the bmp, png and jpg files inside it; any other listed
 * folder opens a new NavigationInSpareParts rooted at it. The row position is stored in its Tag,
 * so click handlers attached at inflation read the current FolderList entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

using Briteria.Utils;

namespace Briteria.Resources.Pages
{
    class SparePartsListAdapter : BaseAdapter
    {
        private Context _Context;
        /// <summary>
        /// Full paths of the listed folders, sorted by string; their order defines the positions
        /// used by Count, GetItem and row Tags.
        /// </summary>
        private List<string> FolderList;

        /// <summary>
        /// Recursive search. It returns true when some directory below root holds a non-empty
        /// spare-parts folder, and with addToArray it records each direct child for which that
        /// holds. Example: root/A/SpareParts (non-empty) and root/B/C/SpareParts add root/A and
        /// root/B, while root/D without one is skipped.
        /// </summary>
        private bool ContainsSpareParts(string root, bool addToArray)
        {
            bool containsSpareParts = false;
            Java.IO.File rootFile = new Java.IO.File(root);
            string[] rootListFile = rootFile.List();
            if (rootListFile != null)
            {
                foreach (string childFileName in rootListFile)
                {
                    Java.IO.File childFile = new Java.IO.File(root + "/" + childFileName);
                    if (childFile.IsDirectory)
                    {
                        // An empty spare-parts folder does not count. Instead it is recursed into
                        // like any directory and yields false. A non-empty one returns at once,
                        // without visiting the remaining siblings.
                        if (childFileName.CompareTo(RRConstants.SparePartsFolderName) == 0 && childFile.List().Length != 0)
                        {
                            return true;
                        }
                        // Deeper levels pass false, so only top-level children are recorded;
                        // inside those nested calls the flag stays true once set.
                        containsSpareParts |= ContainsSpareParts(root + "/" + childFileName, false);
                    }
                    // Resetting after each recorded child stops a later sibling from being added
                    // just because an earlier one matched.
                    if (containsSpareParts && addToArray == true)
                    {
                        this.FolderList.Add(root + "/" + childFileName);
                        containsSpareParts = false;
                    }
                }
            }
            // Sorts FolderList in place by path string.
            Java.Util.Collections.Sort(this.FolderList);
            
            return containsSpareParts;
        }

        public SparePartsListAdapter(Context context, string root)
        {
            this._Context = context;
            this.FolderList = new List<string>();

            this.ContainsSpareParts(root, true);
        }

        public override int Count
        {
            get
            {
                return this.FolderList.Count;
            }
        }

        /// <summary>
        /// The string is converted implicitly to Java.Lang.Object.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return this.FolderList[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Three view types match FolderType's range 0 to 2, so recycled rows are only reused for
        /// entries of the same kind.
        /// </summary>
        public override int ViewTypeCount
        {
            get
            {
                return 3;
            }
        }

        public override int GetItemViewType(int position)
        {
            return this.FolderType(position);
        }

        /// <summary>
        /// Returns 2 when the path cannot be listed (not a directory or unreadable), 1 when it
        /// directly contains the spare-parts folder, and 0 otherwise.
        /// </summary>
        private int FolderType(int position)
        {
            string[] rootListFile = new Java.IO.File(this.FolderList[position]).List();
            if (rootListFile == null)
            {
                return 2;
            }
            return rootListFile.Any(c => c.CompareTo(RRConstants.SparePartsFolderName) == 0) ? 1 : 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View v = convertView;

            // Handlers are attached only to newly inflated rows. Because recycling stays within
            // one view type, a reused row keeps a handler of the right kind, and type-2 rows get
            // none.
            if (v == null)
            {
                LayoutInflater inflater = (LayoutInflater)_Context.GetSystemService(Context.LayoutInflaterService);
                v = inflater.Inflate(Resource.Layout.NavigationInPartsListItem, parent, false);

                RelativeLayout nl = v.FindViewById<RelativeLayout>(Resource.Id.NavigationInPartsItemArea);
                string[] rootListFile = new Java.IO.File(this.FolderList[position]).List();
                if (rootListFile != null)
                {
                    // Presence of the spare-parts folder alone decides the gallery branch, whether
                    // or not it is empty.
                    bool isLast = false;
                    foreach (string childFileName in rootListFile)
                    {
                        if (childFileName.CompareTo(RRConstants.SparePartsFolderName) == 0)
                        {
                            isLast = true;
                        }
                    }
                    if(isLast)
                    {
                        nl.Click += (s, arg) =>
                        {
                            Activity a = (Activity)this._Context;
                            IList<string> l = new List<string>();
                            // The path is read from the row's Tag at click time rather than
                            // captured, so a recycled row opens its current entry.
                            string[] innerFiles = new Java.IO.File(this.FolderList[(int)v.FindViewById<RelativeLayout>(Resource.Id.NavigationInPartsItemArea).Tag] + "/" + RRConstants.SparePartsFolderName).List();
                            if (innerFiles != null)
                            {
                                foreach (string singleFile in innerFiles)
                                {
                                    // The text after the last dot is lowercased, so
                                    // "Pump.Front.JPG" gives "jpg". A name without a dot yields
                                    // the whole name, which never matches.
                                    string[] extension = singleFile.Split('.');
                                    string ext = extension[extension.Length - 1].ToLower();
                                    if (ext == "bmp" || ext == "png" || ext == "jpg")
                                    {
                                        l.Add(this.FolderList[(int)v.FindViewById<RelativeLayout>(Resource.Id.NavigationInPartsItemArea).Tag] + "/" + RRConstants.SparePartsFolderName + "/" + singleFile);
                                    }
                                } 
                            }
                            Intent i = new Intent(this._Context, typeof(SparePartsGallery));
                            i.PutStringArrayListExtra("SparePartsGalleryPath", a.Intent.GetStringArrayListExtra("NavigationInSparePartsPath").ToList<string>());
                            i.PutExtra("PreviousPage", "NavigationInSpareParts");
                            i.PutExtra("SparePartsGallery_Position", this.FolderList[(int)v.FindViewById<RelativeLayout>(Resource.Id.NavigationInPartsItemArea).Tag] + "/" + RRConstants.SparePartsFolderName);
                            // The gallery gets the image count along with the full image paths.
                            i.PutExtra("AttachmentsNumber", l.Count);
                            i.PutStringArrayListExtra("ListAttachments", l);
                            a.StartActivityForResult(i, 0);
                            a.OverridePendingTransition(Resource.Animation.AnimationRight, Resource.Animation.AnimationLeft);
                        };
                    }
                    else
                    {
                        nl.Click += (s, arg) =>
                        {
                            Activity a = (Activity)this._Context;
                            Intent i = new Intent(this._Context, typeof(NavigationInSpareParts));
                            i.PutStringArrayListExtra("NavigationInSparePartsPath", a.Intent.GetStringArrayListExtra("NavigationInSparePartsPath").ToList<string>());
                            i.PutExtra("PreviousPage", "NavigationInSpareParts");
                            // The tapped folder becomes the root of the next navigation page.
                            i.PutExtra("NavigationInSpareParts_Position", this.FolderList[(int)v.FindViewById<RelativeLayout>(Resource.Id.NavigationInPartsItemArea).Tag]);
                            a.StartActivityForResult(i, 0);
                            a.OverridePendingTransition(Resource.Animation.AnimationRight, Resource.Animation.AnimationLeft);

                        };
                    }
                }
            }
            // Refreshed on every call so the click handlers above resolve the right FolderList
            // index.
            v.FindViewById<RelativeLayout>(Resource.Id.NavigationInPartsItemArea).Tag = position;
            // Shows the last path segment: "/data/Plant/Pump" displays "Pump".
            v.FindViewById<TextView>(Resource.Id.TextItemNavigationInParts).Text = this.FolderList[position].Split('/')[this.FolderList[position].Split('/').Length - 1];
            return v;
        }
    }
}
