/*
 * Lists image files found directly in one folder and opens SparePartsDrawing for the tapped one.
 * The constructor collects paths whose extension, compared case-insensitively, is bmp, png or jpg,
 * and sorts them; subfolders are not entered. Each row shows a format icon and the file name. Its
 * position is kept in the row's Tag, so the click handler, attached once when the row is inflated,
 * passes the current image, its index and the whole list to the drawing page.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

using Briteria.Utils;

namespace Briteria.UserInterface.Pages
{
    class SparePartsGalleryListAdapter : BaseAdapter
    {
        private Context _Context;
        /// <summary>
        /// Full image paths, sorted; list positions double as the image indexes sent to
        /// SparePartsDrawing.
        /// </summary>
        private List<String> ImagesList;

        /// <summary>
        /// Adds root + "/" + name for each matching file directly in root. An unlistable root (List
        /// returns null) leaves the list empty.
        /// </summary>
        private bool ContainsSpareParts(string root, bool addToList)
        {
            bool containsImages = false;
            Java.IO.File rootFile = new Java.IO.File(root);
            string[] rootListFile = rootFile.List();
            if (rootListFile != null)
            {
                foreach (string childFileName in rootListFile)
                {
                    // "Valve.Side.PNG" splits to ["Valve", "Side", "PNG"] and gives "png". A name
                    // without a dot keeps the whole name and is skipped.
                    string[] extension = childFileName.Split('.');
                    string ext = extension[extension.Length - 1].ToLower();
                    if (ext == "bmp" || ext == "png" || ext == "jpg")
                    {
                        ImagesList.Add(root + "/" + childFileName);
                    }
                }
            }
            // Sorting by full path gives the same order as by file name, since all entries share
            // one root.
            Java.Util.Collections.Sort(ImagesList);

            return containsImages;
        }

        public SparePartsGalleryListAdapter(Context context, string root)
        {
            _Context = context;
            ImagesList = new List<string>();

            ContainsSpareParts(root, true);
        }

        public override int Count
        {
            get
            {
                return ImagesList.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return ImagesList[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View v = convertView;

            if (v == null)
            {
                LayoutInflater inflater = (LayoutInflater)_Context.GetSystemService(Context.LayoutInflaterService);
                v = inflater.Inflate(Resource.Layout.SparePartsGalleryListItem, parent, false);
                // Attached once per inflated row; it reads the index from the Tag at click time,
                // so recycled rows open their current image.
                v.FindViewById<RelativeLayout>(Resource.Id.SparePartsGalleryItemArea).Click += (s, arg) =>
                {
                    Intent i = new Intent(_Context, typeof(SparePartsDrawing));
                    i.PutStringArrayListExtra("SparePartsDrawingPath", ((Activity)_Context).Intent.GetStringArrayListExtra("SparePartsGalleryPath").ToList<string>());
                    i.PutExtra("PreviousPage", "SparePartsGallery");
                    // Sends both the selected path and its index, plus the whole list, so the
                    // drawing page can locate and move between images.
                    i.PutExtra("SparePartsDrawing_Position", ImagesList[(int)v.FindViewById<RelativeLayout>(Resource.Id.SparePartsGalleryItemArea).Tag]);
                    i.PutExtra("SparePartsDrawing_ImageNumber", (int)v.FindViewById<RelativeLayout>(Resource.Id.SparePartsGalleryItemArea).Tag);
                    i.PutStringArrayListExtra("SparePartsDrawing_Images", ImagesList);
                    i.PutExtra("ShowBasket", false);
                    i.PutExtra("SparePartsDrawing_ImageID", 1);
                    ((Activity)_Context).StartActivityForResult(i, 0);
                    ((Activity)_Context).OverridePendingTransition(Resource.Animation.AnimationRight, Resource.Animation.AnimationLeft);
                };
            }
            // Updated on every call to keep the Tag in step with the row's current position.
            v.FindViewById<RelativeLayout>(Resource.Id.SparePartsGalleryItemArea).Tag = position;
            //gestione dell'immagine del file collegato
            switch (ImagesList[position].Split('.')[ImagesList[position].Split('.').Length - 1].ToLower())
            {
                case "bmp":
                    v.FindViewById<ImageView>(Resource.Id.ImageSparePartsGallery).SetImageResource(Resource.Drawable.bmp);
                    break;
                case "gif":
                    v.FindViewById<ImageView>(Resource.Id.ImageSparePartsGallery).SetImageResource(Resource.Drawable.gif);
                    break;
                case "png":
                    v.FindViewById<ImageView>(Resource.Id.ImageSparePartsGallery).SetImageResource(Resource.Drawable.png);
                    break;
                case "jpg":
                    v.FindViewById<ImageView>(Resource.Id.ImageSparePartsGallery).SetImageResource(Resource.Drawable.jpg);
                    break;
            }
            // Displays only the file name, the text after the last slash.
            v.FindViewById<TextView>(Resource.Id.TextItemSparePartsGallery).Text = ImagesList[position].Split('/')[ImagesList[position].Split('/').Length - 1];
            return v;
        }
    }
}
