/*
 * Lists the entries of one directory in an Android list so a user can pick a file. The constructor
 * scans the root once. It keeps files whose extension is in a fixed set and that carry none of the
 * Encrypted, Hidden, Offline, System or Temporary attributes. It keeps folders only when some file
 * beneath them, at any depth, has such an extension. GetView binds each row to a folder or file
 * layout and stores the row position in that layout's Tag. Tapping a folder opens another
 * FilePicker for it, and tapping a file returns its name and path as the activity result and
 * finishes.
 */
namespace Briteria.UserInterface.Pages;

using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Briteria.Common;
using Briteria.UserInterface;
using Resource = Briteria.UserInterface.Resource;


class FilePickerListAdapter : BaseAdapter
{
    /// <summary>
    /// One row, either a folder or a file. Folder items leave FileExtension null. A file is only
    /// added when its extension is in the accepted list, so an empty extension always marks a
    /// folder, and GetView relies on that.
    /// </summary>
    private class Item
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string FileExtension { get; set; }
    }

    private readonly string[] _fileExtensions;
    private readonly Context _context;
    /// <summary>
    /// Filled and then re-sorted in the constructor; the positions used by GetView and the click
    /// handlers index into this list.
    /// </summary>
    private readonly List<Item> _items = new List<Item>();

    public FilePickerListAdapter(Context context, string root)
    {
        _fileExtensions = new string[]
        {
            ".avi", ".mp4", ".mkv", ".3gp", ".bmp", ".gif", ".png", ".jpg", ".jpeg", ".tiff", ".pdf", ".doc", ".docx",
            ".txt", ".xls", ".xlsx", ".xlsm", ".dwg", ".dxf", ".htm", ".html"
        };

        _context = context;

        // Only the immediate entries of root become rows; the recursive search below only decides
        // whether a folder row appears.
        foreach (var fileSystemEntry in Directory.EnumerateFileSystemEntries(root))
        {
            Item directoryItem = new Item();
            directoryItem.FilePath = fileSystemEntry;

            var attributes = File.GetAttributes(fileSystemEntry);
            if ((attributes.HasFlag(FileAttributes.Directory)) )
            {
                try
                {
                    // The query is lazy, so the recursive walk actually runs inside the All call
                    // below, and any exception it throws, such as for an unreadable subfolder, is
                    // caught here.
                    var fileInfo = from s in Directory.EnumerateFileSystemEntries(fileSystemEntry, "*.*", SearchOption.AllDirectories).
                                   Where(s => (!File.GetAttributes(s).HasFlag(FileAttributes.Directory)) )
                                   select new FileInfo(s);

                    // Not all-unmatched means at least one match. All stops at the first file
                    // whose extension matches, so the walk ends early once an accepted file is
                    // found. An empty folder, or one holding only other types, makes All true and
                    // is skipped.
                    if (!fileInfo.All(fileInfo => !_fileExtensions.Contains(fileInfo.Extension, StringComparer.OrdinalIgnoreCase)))
                    {
                        var directoryInfo = new DirectoryInfo(fileSystemEntry);
                        directoryItem.FileName = directoryInfo.Name;

                        _items.Add(directoryItem);
                    }
                }
                catch (Exception ex)
                {
                    // A folder that cannot be walked is logged and left out, and the scan goes on
                    // with the next entry.
                    Logger.Logger.Default.Log($"Try to read directory [{fileSystemEntry}] failed ", ex);
                }
            }
            else
            {
                var attributesT = File.GetAttributes(fileSystemEntry);

                if ( (!attributesT.HasFlag(FileAttributes.Encrypted))  &&
                     (!attributesT.HasFlag(FileAttributes.Hidden))     &&
                     (!attributesT.HasFlag(FileAttributes.Offline))    &&
                     (!attributesT.HasFlag(FileAttributes.System))     &&
                     (!attributesT.HasFlag(FileAttributes.Temporary))  )
                {
                    var file = new FileInfo(fileSystemEntry);
                    directoryItem.FileName = file.Name;
                    directoryItem.FileExtension = file.Extension;

                    // Case-insensitive, so photo.JPG and photo.jpg both pass.
                    if (_fileExtensions.Contains(file.Extension, StringComparer.OrdinalIgnoreCase))
                    {
                        _items.Add(directoryItem);
                    }
                }
            }
        }

        // Folders and files are mixed and ordered by full name with the default string comparer.
        // For files the name already includes the extension, so ThenBy only separates items whose
        // names are equal.
        _items = _items.OrderBy(i => i.FileName).ThenBy(i => i.FileExtension).ToList();
    }

    public override int Count
    {
        get { return _items.Count; }
    }

    public override Java.Lang.Object GetItem(int position)
    {
        return new Java.Lang.String(_items[position].FilePath);
    }

    public override long GetItemId(int position)
    {
        return position;
    }

    /// <summary>
    /// A recycled convertView may have the other layout, so each branch looks for its own layout id
    /// and inflates a fresh view when it is absent. Each property a branch sets is set again on
    /// every call, because the previous row shown in the view may have changed it.
    /// </summary>
    public override View GetView(int position, View convertView, ViewGroup parent)
    {
        View view = null;
        if (convertView == null)
        {
            if (string.IsNullOrEmpty(_items[position].FileExtension))
            {
                // It's a folder
                view = CreateFolderView(parent);
            }
            else
            {
                view = CreateFileView(parent);
            }
        }
        else
        {
            view = convertView;
        }

        if (string.IsNullOrEmpty(_items[position].FileExtension))
        {
            // It's a folder
            if (view.FindViewById<LinearLayout>(Resource.Id.FilePicker_FolderItem_Layout) == null)
            {
                view = CreateFolderView(parent);
            }

            // Tag holds the current position, and the click handler reads it at tap time, so a
            // recycled view acts on the row it now shows.
            view.FindViewById<LinearLayout>(Resource.Id.FilePicker_FolderItem_Layout).Tag = position;
            view.FindViewById<TextView>(Resource.Id.FilePicker_FolderItem_Title).Text = _items[position].FileName;
        }
        else
        {
            if (view.FindViewById<LinearLayout>(Resource.Id.FilePicker_FileItem_Layout) == null)
            {
                view = CreateFileView(parent);
            }

            view.FindViewById<LinearLayout>(Resource.Id.FilePicker_FileItem_Layout).Tag = position;
            // 54dp row height and 50dp icon width are the defaults. Image rows enlarge them to
            // 104dp and 100dp, so a recycled image row is shrunk back here.
            view.FindViewById<LinearLayout>(Resource.Id.FilePicker_FileItem_Layout).LayoutParameters.Height =
                PlatformHelper.ConvertDpToPixel(54, _context);

            view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Icon).LayoutParameters.Width =
                PlatformHelper.ConvertDpToPixel(50, _context);

            view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Preview).Visibility = ViewStates.Gone;

            view.FindViewById<TextView>(Resource.Id.FilePicker_FileItem_Title).Text = _items[position].FileName;

            // Releases the bitmap held by the icon's drawable, if any, before a new image or
            // resource replaces it.
            if (view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Icon).Drawable != null && ((Android.Graphics.Drawables.BitmapDrawable)view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Icon).Drawable).Bitmap != null)
                ((Android.Graphics.Drawables.BitmapDrawable)view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Icon).Drawable).Bitmap.Dispose();

            // ToLower matches the lowercase labels, so .PDF and .pdf get the same icon. Of the
            // accepted extensions, .mp4, .mkv, .3gp, .txt and .xlsm have no case of their own and
            // get the generic icon.
            switch (_items[position].FileExtension.ToLower())
            {
                case ".avi":
                    view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Icon).SetImageResource(Resource.Drawable.filepicker_file_video);
                    break;

                case ".bmp":
                case ".gif":
                case ".png":
                case ".jpg":
                case ".jpeg":
                case ".tiff":
                    if (view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Icon).Drawable != null && ((Android.Graphics.Drawables.BitmapDrawable)view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Icon).Drawable).Bitmap != null)
                        ((Android.Graphics.Drawables.BitmapDrawable)view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Icon).Drawable).Bitmap.Dispose();

                    // Image files show a thumbnail instead of an icon. The row grows to 104dp and
                    // the file is decoded for a 100dp by 100dp target, converted to pixels for the
                    // current screen.
                    view.FindViewById<LinearLayout>(Resource.Id.FilePicker_FileItem_Layout).LayoutParameters.Height =
                        PlatformHelper.ConvertDpToPixel(104, _context);

                    view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Icon).LayoutParameters.Width =
                        PlatformHelper.ConvertDpToPixel(100, _context);

                    view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Icon).SetImageBitmap(
                        PlatformHelper.DecodeSampledBitmapFromFile(_items[position].FilePath,
                            PlatformHelper.ConvertDpToPixel(100, _context),
                            PlatformHelper.ConvertDpToPixel(100, _context)));
                    break;

                case ".pdf":
                    view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Icon).SetImageResource(Resource.Drawable.filepicker_file_pdf);
                    break;

                case ".doc":
                case ".docx":
                    view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Icon).SetImageResource(Resource.Drawable.filepicker_file_text);
                    break;

                case ".xls":
                case ".xlsx":
                    view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Icon).SetImageResource(Resource.Drawable.filepicker_file_excel);
                    break;

                case ".dwg":
                case ".dxf":
                    view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Icon).SetImageResource(Resource.Drawable.filepicker_file_drawing);
                    break;

                case ".htm":
                case ".html":
                    view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Icon).SetImageResource(Resource.Drawable.filepicker_file_web);
                    break;

                default:
                    view.FindViewById<ImageView>(Resource.Id.FilePicker_FileItem_Icon).SetImageResource(Resource.Drawable.filepicker_file_generic);
                    break;
            }
        }

        return view;
    }

    private View CreateFolderView(ViewGroup parent)
    {
        // Inflated against parent with attachToRoot false, so the list view attaches the row
        // itself.
        View view = ((LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService))
                .Inflate(Resource.Layout.FilePicker_FolderListItem, parent, false);
        // Attached once per inflated view. The handler captures that view, so it keeps working
        // after recycling.
        view.FindViewById<LinearLayout>(Resource.Id.FilePicker_FolderItem_Layout).Click += delegate(object sender, EventArgs arg)
        {
            var position = (int) view.FindViewById<LinearLayout>(Resource.Id.FilePicker_FolderItem_Layout).Tag;
            var item = _items[position];

            Context context = this._context;

            // Starts a child FilePicker with request code 7. It forwards the current activity's
            // FilePicker_Path list and PreviousPage and adds the tapped folder's name and path.
            // The casts require _context to be an Activity.
            Intent intent = new Intent(this._context, typeof(FilePicker));
            intent.PutStringArrayListExtra("FilePicker_Path", ((Activity) context).Intent.GetStringArrayListExtra("FilePicker_Path"));
            intent.PutExtra("PreviousPage", ((Activity) context).Intent.GetStringExtra("PreviousPage"));
            intent.PutExtra("Transition", 4);
            intent.PutExtra("FilePicker_FolderName", item.FileName);
            intent.PutExtra("FilePicker_Position", item.FilePath);

            ((Activity) context).StartActivityForResult(intent, 7);
            ((Activity) context).OverridePendingTransition(Resource.Animation.umr_from_right, Resource.Animation.umr_to_left);
        };

        return view;
    }

    private View CreateFileView(ViewGroup parent)
    {
        View view = ((LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService))
                .Inflate(Resource.Layout.FilePicker_FileListItem, parent, false);

        view.FindViewById<LinearLayout>(Resource.Id.FilePicker_FileItem_Layout).Click += delegate (object sender, EventArgs arg)
        {
            var position = (int)view.FindViewById<LinearLayout>(Resource.Id.FilePicker_FileItem_Layout).Tag;
            var item = _items[position];

            Context context = this._context;

            // The empty intent carries the picked file's name and path back as this activity's
            // result before it finishes.
            Intent intent = new Intent();
            intent.PutStringArrayListExtra("FilePicker_Path", ((Activity) context).Intent.GetStringArrayListExtra("FilePicker_Path"));
            intent.PutExtra("PreviousPage", ((Activity) context).Intent.GetStringExtra("PreviousPage"));
            intent.PutExtra("Transition", 2);
            intent.PutExtra("FilePicker_FileName", item.FileName);
            intent.PutExtra("FilePicker_Position", item.FilePath);

            ((Activity) context).SetResult(Result.Ok, intent);
            ((Activity) context).Finish();
        };

        return view;
    }
}
