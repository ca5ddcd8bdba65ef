/*
 * Fills the list on NavigationInSpareParts with folder rows. Each of the two factory methods
 * builds its own entry list: the first page gets one "Rides" folder of type RideList, and the ride
 * list gets one RideDetail folder per ride. GetView inflates a folder row only when no recycled
 * view is given, and it always refreshes the row's text and the Tag on its container. A click
 * reads that Tag back to find the entry. A RideList entry then opens NavigationInSpareParts one
 * level deeper, and a RideDetail entry opens SparePartsGallery for the ride.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Briteria.Storage.Entities;

using AndroidEvents = Android.Views.View;
using Briteria.DataLogic;
using Briteria.Storage.Repositories;

namespace Briteria.UserInterface.Pages
{
    class SparePartsListAdapter : BaseAdapter
    {
        /// <summary>
        /// None marks the first page, RideList the list of rides, and RideDetail a single ride that
        /// opens the gallery.
        /// </summary>
        public enum FolderType
        {
            None,
            RideList,
            RideDetail,
        }

        /// <summary>
        /// The factories here set only Name, IsFolder, FolderType and RideId.
        /// </summary>
        public class Entry
        {
            public string Name { get; set; }
            public bool IsFolder { get; set; }
            public FolderType FolderType { get; set; }
            public int ContentId { get; set; }
            public int AttachmentId { get; set; }
            public int ImageIndex { get; set; }
            public int RideId { get; set; }
        }

        NavigationInSpareParts _parent;
        List<Entry> _entries;

        #region Construction of Adapter

        /// <summary>
        /// Private, so an adapter can only be built through the factory methods, which also set
        /// _parent and _entries.
        /// </summary>
        private SparePartsListAdapter()
        {
        }

        //Screen / Control to fill.
        //The screen has not parameters 
        public static SparePartsListAdapter AdapterForFirstPage(NavigationInSpareParts parent)
        {
            SparePartsListAdapter sa = new SparePartsListAdapter();
            sa._parent = parent;
            sa._entries = new List<Entry>();

            // The first page has exactly one entry.
            sa._entries.Add(new Entry()
            {
                IsFolder = true,
                FolderType = FolderType.RideList,
                Name = "Rides"

            });

            return sa;
        }

        //Screen / Control to fill with the given rides
        public static SparePartsListAdapter AdapterForRideList(NavigationInSpareParts parent, List<DB_Ride> rides)
        {
            SparePartsListAdapter sa = new SparePartsListAdapter();
            sa._parent = parent;
            sa._entries = new List<Entry>();

            //One folder per ride
            foreach (DB_Ride ride in rides)
            {
                sa._entries.Add(new Entry()
                {
                    IsFolder = true,
                    FolderType = FolderType.RideDetail,
                    Name = ride.Name,
                    RideId = ride.RideId
                });
            }
            return sa;
        }


        #endregion

        #region Base Adapter implementation

        public override int Count
        {
            get { return _entries.Count; }
        }

        /// <summary>
        /// Entries are not exposed as Java objects; the click handler finds its entry through the
        /// row's Tag instead.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            //We handle all gets inside the convert view that we create in GetView.
            return null;
        }

        public override long GetItemId(int position)
        {
            // The position itself is used as the id.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View v = null;

            // Only folder rows are created, and every entry built by the factories is a folder.
            if (convertView == null)
            {
                if (_entries[position].IsFolder)
                {
                    v = CreateFolderView(position, parent);
                }
            }
            else
            {
                // A recycled row keeps the click handler it was given when inflated, and that
                // handler reads Tag, so it follows the new position.
                v = convertView;
            }

            //Update info
            if (_entries[position].IsFolder)
            {
                UpdateFolderView(position, v, parent);
            }

            return v;
        }

        #endregion

        #region Private methods

        private View CreateFolderView(int position, ViewGroup parent)
        {
            var context = _parent;
            // attachToRoot is false because the ListView adds the returned row itself.
            View rowView = ((LayoutInflater)context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.NRemDesGalleryFolderRow, parent, false);

            //For the button/container: Put, at the container move to
            //Also sets the position as the tag of the control instance itself (to be able to reread at event time)
            rowView.FindViewById<RelativeLayout>(Resource.Id.row_container).Tag = position;
            // The handler is attached once per inflated row; recycling does not add another one.
            rowView.FindViewById<RelativeLayout>(Resource.Id.row_container).Click += (s, arg) =>
            {
                int rowPosition = (int)((RelativeLayout)s).Tag;
                Entry currentNode = _entries[rowPosition];
                Intent intent = null;
                switch (currentNode.FolderType)
                {
                    case FolderType.RideList:
                        intent = new Intent(_parent, typeof(NavigationInSpareParts));
                        intent.PutStringArrayListExtra(NavigationInSpareParts.PathIntentName, _parent.Intent.GetStringArrayListExtra(NavigationInSpareParts.PathIntentName));
                        // The child's position is the separator plus the folder name, for example
                        // "/Rides".
                        intent.PutExtra(NavigationInSpareParts.PositionIntentName, Path.DirectorySeparatorChar + currentNode.Name);
                        intent.PutExtra(NavigationInSpareParts.FolderTypeIntentName, (int)currentNode.FolderType);
                        break;

                    case FolderType.RideDetail:
                        intent = new Intent(_parent, typeof(SparePartsGallery));
                        intent.PutStringArrayListExtra(SparePartsGallery.PathIntentName, _parent.Intent.GetStringArrayListExtra(NavigationInSpareParts.PathIntentName));
                        intent.PutExtra("PreviousPage", "NavigationInSpareParts");
                        // For example, "/Rides" combined with ride "Pump" gives "/Rides/Pump";
                        // PreviousPage keeps the user on this list when the gallery closes.
                        intent.PutExtra(SparePartsGallery.PositionIntentName, Path.Combine(_parent.Intent.GetStringExtra(NavigationInSpareParts.PositionIntentName), currentNode.Name));
                        intent.PutExtra(SparePartsGallery.RideIdIntentName, currentNode.RideId);
                        break;
                }

                // The child is started for a result so that NavigationInSpareParts can react to
                // its PreviousPage in OnActivityResult.
                _parent.StartActivityForResult(intent, 0);
                _parent.OverridePendingTransition(Resource.Animation.FormEnterLeft, Resource.Animation.FormExitLeft);
            };

            return rowView;
        }

        /// <summary>
        /// Runs for both new and recycled rows; resetting Tag here keeps the click handler pointing
        /// at the right entry.
        /// </summary>
        private void UpdateFolderView(int position, View view, ViewGroup parent)
        {
            Entry entry = _entries[position];

            //For the button/container: Put, at the container move to
            //Also sets the position as the tag of the control instance itself (to be able to reread at event time)
            view.FindViewById<RelativeLayout>(Resource.Id.row_container).Tag = position;
            view.FindViewById<TextView>(Resource.Id.row_content).Text = entry.Name;
        }

        #endregion
    }
}
