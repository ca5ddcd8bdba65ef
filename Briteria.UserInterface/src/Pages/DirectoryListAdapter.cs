/*
 * Feeds the folder browser's list, building rows from a category tree and attachment records
 * through the Create factories or from a scan of a directory on disk. GetView inflates a folder
 * row or a file row and stores the row's position in the layout root's Tag, which the click
 * handlers read to find their item. A folder click starts another NavigationInFolder page with the
 * folder's path, type and ids as extras. A file click sends an attachment down the
 * download-and-open path, or decrypts the local file into a new temp folder, records the copy's
 * path on the activity as fullFileUri and opens it.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Interop;
using Java.IO;
using Java.Lang;
using Java.Util.Zip;
using Briteria.Common;
using Briteria.Logger;
using Briteria.Storage;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UserInterface.Utils;
using CategoryNode = rides.protocol.CategoryNode;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Briteria.UserInterface.Pages
{
    class DirectoryListAdapter : BaseAdapter
    {
        /// <summary>
        /// Kind of node a folder row leads to; it is sent to the next page as an int extra, so the
        /// numeric order of the members is part of that exchange.
        /// </summary>
        public enum FolderType
        {
            Root,
            Category,
            Ride,
            Content
        }

        /// <summary>
        /// The hosting context; the open and decrypt helpers cast it with "as" to Activity or
        /// NavigationInFolder and use the result directly.
        /// </summary>
        Context _Context;
        /// <summary>
        /// Rows in display order; a row's index here is what GetView puts in the Tag and what the
        /// click handlers look up.
        /// </summary>
        List<ItemFile> FolderList;
        /// <summary>
        /// The owning page, whose Intent and UILockManager are read by OpenAttachment and
        /// DecryptFile; the private constructor sets it and the directory constructor leaves it
        /// unset.
        /// </summary>
        public NavigationInFolder callingObject;
        /// <summary>
        /// Next gallery index to hand out while the directory constructor numbers its image rows.
        /// </summary>
        int ImageViewerNumber;
        /// <summary>
        /// Image paths handed as a whole to the gallery by OpenImage; only the directory
        /// constructor fills it.
        /// </summary>
        List<string> ImagesList;
        /// <summary>
        /// Name of the current folder, joined onto the path that child folders receive.
        /// </summary>
        string _label;

        /// <summary>
        /// Used by the factories: every folder row gets FilePath set to the Position extra joined
        /// with the Label extra, which is the path of this page itself, and a missing extra counts
        /// as empty. Example: Position "Plant" and Label "Pumps" give each folder row
        /// "Plant/Pumps"; opening child "Seals" passes that as its Position and "Seals" as its
        /// Label, so that page's folders get "Plant/Pumps/Seals".
        /// </summary>
        private DirectoryListAdapter(NavigationInFolder parent, List<ItemFile> items)
        {
            _Context = parent;
            callingObject = parent;
            FolderList = items;
            ImagesList = new List<string>();
            _label = parent.Intent.GetStringExtra(NavigationInFolder.LabelIntentName);
            var position = System.IO.Path.Combine(parent.Intent.GetStringExtra(NavigationInFolder.PositionIntentName) ?? string.Empty, _label ?? string.Empty);
            foreach (var item in FolderList.Where(i => i.IsFolder))
            {
                item.FilePath = position;
            }
        }

        /// <summary>
        /// Root level: only the child nodes of parentCategory, with no attachment rows.
        /// </summary>
        public static DirectoryListAdapter CreateRootAdapter(NavigationInFolder parent, CategoryNode parentCategory)
        {
            return new DirectoryListAdapter(parent, NodeItems(parentCategory));
        }

        /// <summary>
        /// Child category and ride folders come first, then one content folder per ContentId,
        /// sorted by name among themselves.
        /// </summary>
        public static DirectoryListAdapter CreateCategoryAdapter(NavigationInFolder parent, CategoryNode parentCategory, List<DB_Attachment> attachments)
        {
            return new DirectoryListAdapter(parent, NodeItems(parentCategory).Concat(ContentItems(attachments)).ToList());
        }

        /// <summary>
        /// Rides are listed exactly like categories.
        /// </summary>
        public static DirectoryListAdapter CreateRideAdapter(NavigationInFolder parent, CategoryNode parentCategory, List<DB_Attachment> attachments)
        {
            return CreateCategoryAdapter(parent, parentCategory, attachments);
        }

        /// <summary>
        /// One file row per attachment, sorted by file name.
        /// </summary>
        public static DirectoryListAdapter CreateContentAdapter(NavigationInFolder parent, int contentId, List<DB_Attachment> attachments)
        {
            return new DirectoryListAdapter(parent, attachments.OrderBy(a => a.FileName).Select(AttachmentItem).ToList());
        }

        /// <summary>
        /// A null node or null ChildNodes yields an empty list. A child with a RideId becomes a
        /// Ride folder whose NodeId is that ride id; otherwise it is a Category folder with its
        /// CategoryId, or 0 when that is missing too. Example: RideId 7 and CategoryId 3 give Type
        /// Ride and NodeId 7.
        /// </summary>
        static List<ItemFile> NodeItems(CategoryNode node)
        {
            return (node?.ChildNodes ?? new List<CategoryNode>()).Select(n => new ItemFile
            {
                FileName = n.Description,
                FileExtension = string.Empty,
                Type = n.RideId.HasValue ? FolderType.Ride : FolderType.Category,
                NodeId = n.RideId ?? n.CategoryId.GetValueOrDefault()
            }).ToList();
        }

        /// <summary>
        /// Groups attachments by ContentId into one folder each, named after the first attachment's
        /// ContentDescription or, when that is null, the ConstContent enum name for the id; the
        /// group's attachments travel with the row so a click can pass them to the next page.
        /// </summary>
        static IEnumerable<ItemFile> ContentItems(List<DB_Attachment> attachments)
        {
            return attachments.GroupBy(a => a.ContentId).Select(g => new ItemFile
            {
                FileName = g.First().ContentDescription ?? ((Briteria.UIEntities.Entities.Enum.ConstContent)g.Key).ToString(),
                FileExtension = string.Empty,
                Type = FolderType.Content,
                NodeId = g.Key,
                Attachments = g.ToList()
            }).OrderBy(i => i.FileName);
        }

        /// <summary>
        /// Turns an attachment into a file row: "Report.PDF" gives FileName "Report" and
        /// FileExtension "pdf". Because Attachment is set, the row is never a folder, even when the
        /// name has no extension.
        /// </summary>
        static ItemFile AttachmentItem(DB_Attachment attachment)
        {
            return new ItemFile
            {
                FilePath = attachment.FullFilePath,
                FileName = System.IO.Path.GetFileNameWithoutExtension(attachment.FileName),
                FileExtension = (System.IO.Path.GetExtension(attachment.FileName) ?? string.Empty).TrimStart('.').ToLower(),
                Attachment = attachment
            };
        }

        /// <summary>
        /// position indexes FolderList directly, so it must lie between 0 and Count; the list is
        /// redrawn only when notifyDataSetChanged is true.
        /// </summary>
        public void InsertAttachment(int position, DB_Attachment attachment, bool notifyDataSetChanged = false)
        {
            FolderList.Insert(position, AttachmentItem(attachment));
            if (notifyDataSetChanged)
                NotifyDataSetChanged();
        }

        /// <summary>
        /// Only redraws; GetView chooses every icon again as rows are rebound.
        /// </summary>
        public void UpdateIcons()
        {
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Lists root on disk, skipping empty subdirectories and splitting each name at dots,
        /// keeping only the first and last parts. Example: "pump.manual.PDF" becomes FileName
        /// "pump" and FileExtension "pdf", and "Drawings" has no dot and becomes a folder row; any
        /// entry without a dot, file or directory, counts as a folder.
        /// </summary>
        public DirectoryListAdapter(Context context, string root, string label)
        {
            this._Context = context;
            this.FolderList = new List<ItemFile>();
            ImageViewerNumber = 0;
            ImagesList = new List<string>();
            this._label = label;

            // java.io.File.list returns null when root is not a readable directory; the adapter
            // then stays empty.
            if (new Java.IO.File(root).List() != null)
            {
                foreach (var item in new Java.IO.File(root).List())
                {
                    var f = new Java.IO.File(root + "/" + item);
                    // Plain files always pass; directories pass only when they hold at least one
                    // entry.
                    if (!f.IsDirectory || (f.IsDirectory && f.List().Length != 0))
                    {
                        var itemFile = new ItemFile();
                        itemFile.FilePath = root + "/" + item;
                        if (!item.Contains("."))
                        {
                            itemFile.FileName = item;
                            itemFile.FileExtension = string.Empty;
                        }
                        else
                        {
                            itemFile.FileName = item.Split('.').First();
                            itemFile.FileExtension = item.Split('.').Last().ToLower();
                        }
                        FolderList.Add(itemFile);
                    }
                }
                // The second OrderBy decides the final order and, being stable, keeps names sorted
                // within each extension, so folder rows with an empty extension come first, then
                // for example all "jpg" rows by name, then the "pdf" rows.
                FolderList = FolderList.OrderBy(ItemList => ItemList.FileName).OrderBy(ItemList => ItemList.FileExtension).ToList();
                // Runs after sorting, so image indexes follow display order: each bmp, gif, png or
                // jpg row gets the next ImagePosition, the index OpenImage later passes to the
                // gallery along with ImagesList, and every other row gets null.
                foreach (var item in FolderList)
                {
                    switch (item.FileExtension)
                    {
                        case "bmp":
                        case "gif":
                        case "png":
                        case "jpg":
                            {
                                item.ImagePosition = ImageViewerNumber++;
                                if (!ImagesList.Contains("file://" + item.FilePath))
                                {
                                    ImagesList.Add(item.FilePath);
                                }
                                break;
                            }
                        default:
                            {
                                item.ImagePosition = null;
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// One list row, either a folder (category, ride or content node, or a directory) or a
        /// file; which fields are set depends on the factory or constructor that built it.
        /// </summary>
        class ItemFile
        {
            public string FilePath { get; set; }
            public string FileName { get; set; }
            public string FileExtension { get; set; }
            /// <summary>
            /// Index into ImagesList for image rows of a directory scan; null otherwise.
            /// </summary>
            public int? ImagePosition { get; set; }
            public FolderType Type { get; set; }
            /// <summary>
            /// Ride or category id for tree folders and ContentId for content folders; it is sent
            /// under both the NodeId and ContentId extras.
            /// </summary>
            public int NodeId { get; set; }
            /// <summary>
            /// All attachments of a content folder, serialized into the next page's intent.
            /// </summary>
            public List<DB_Attachment> Attachments { get; set; }
            public DB_Attachment Attachment { get; set; }
            /// <summary>
            /// A row is a folder when it wraps no attachment and has no extension.
            /// </summary>
            public bool IsFolder => Attachment == null && FileExtension == string.Empty;
        }

        public override int Count
        {
            get { return FolderList.Count; }
        }

        /// <summary>
        /// Returns the row's path, converted to a Java string, rather than the row itself.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return FolderList[position].FilePath;
        }

        /// <summary>
        /// Ids are simply positions.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// A recycled view may have the other layout, so after tagging it checks which root the
        /// view has and inflates the matching layout when the row kind differs. The Tag is
        /// refreshed on every bind because the click handlers attached at inflation read it to find
        /// the row currently shown.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = null;

            if (convertView == null)
            {
                if (FolderList[position].IsFolder)
                {
                    view = OpenFolder(view, parent);
                }
                else
                {
                    // OpenFile awaits nothing before returning, so its task is already complete
                    // and Result does not block.
                    view = OpenFile(view, parent).Result;
                }
            }
            else
                view = convertView;

            // Exactly one of the two roots exists, depending on which layout was inflated.
            if (view.FindViewById<RelativeLayout>(Resource.Id.NavigationInFolder_Folder_RL) != null)
                view.FindViewById<RelativeLayout>(Resource.Id.NavigationInFolder_Folder_RL).Tag = position;
            else
                view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag = position;

            if (FolderList[position].IsFolder)
            {
                if (view.FindViewById<RelativeLayout>(Resource.Id.NavigationInFolder_Folder_RL) == null)
                {
                    // The view of the wrong kind is disposed and replaced, and the new view needs
                    // its Tag set again.
                    view.Dispose();
                    view = OpenFolder(view, parent);
                    view.FindViewById<RelativeLayout>(Resource.Id.NavigationInFolder_Folder_RL).Tag = position;
                }

                view.FindViewById<TextView>(Resource.Id.Folder_Name).Text = FolderList[position].FileName;
            }
            else
            {
                if (view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL) == null)
                {
                    view.Dispose();
                    view = OpenFile(view, parent).Result;
                    view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag = position;
                }

                var fileExtension = FolderList[position].FileExtension;
                switch (fileExtension)
                {
                    case "avi":
                    case "mp4":
                        {
                            // An attachment whose ToUpload is false shows a generic video icon;
                            // any other video, a local file or an attachment with ToUpload set,
                            // gets a small thumbnail made from its path. The Tag read here equals
                            // position, as set above.
                            if (FolderList[position].Attachment != null && !FolderList[position].Attachment.ToUpload)
                            {
                                view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageResource(Resource.Drawable.video_48dp);
                                break;
                            }
                            Bitmap bitmapVideo = ThumbnailUtils.CreateVideoThumbnail(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath, ThumbnailKind.MicroKind);
                            view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageBitmap(bitmapVideo);
                            break;
                        }
                    // Images get a fixed icon, not a thumbnail.
                    case "bmp":
                    case "gif":
                    case "png":
                    case "jpg":
                        {

                            view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageResource(Resource.Drawable.image);

                            break;
                        }
                    case "pdf":
                        {
                            view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageResource(Resource.Drawable.files_pdf);
                            break;
                        }
                    case "doc":
                    case "docx":
                    case "txt":
                        {

                            view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageResource(Resource.Drawable.file_doc);

                            break;
                        }
                    case "xls":
                    case "xlsx":
                        {
                            view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageResource(Resource.Drawable.file_xls);
                            break;
                        }
                    case "dwg":
                    case "dxf":
                        {
                            view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageResource(Resource.Drawable.file_dwg);
                            break;
                        }
                    case "htm":
                    case "html":
                        {
                            view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageResource(Resource.Drawable.file_html);
                            break;
                        }
                    // Any other extension gets the gray generic icon.
                    default:
                        {
                            view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageResource(Resource.Drawable.ic_file_gray_24dp);
                            break;
                        }
                }
                // Only the name without its extension is shown.
                view.FindViewById<TextView>(Resource.Id.FileRowItem_FullFileName).Text = FolderList[position].FileName;

            }
            return view;
        }

        /// <summary>
        /// Inflates a folder row and wires its click, which looks the folder up through the Tag at
        /// click time, so a recycled row opens whatever item it shows now. The next page gets the
        /// Path list unchanged, this folder's FilePath as Position and its name as Label, the type
        /// as int, NodeId under both the node and content keys, and this page's read-only flag;
        /// content folders also send their attachments as XML strings. It is started for a result
        /// with request code 0 and the Right_In and Left_Out animations.
        /// </summary>
        View OpenFolder(View view, ViewGroup parent)
        {
            view = ((LayoutInflater)_Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.NavigationInFolder_Folder, parent, false);
            view.FindViewById<RelativeLayout>(Resource.Id.NavigationInFolder_Folder_RL).Click += (s, arg) =>
            {
                var folder = FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.NavigationInFolder_Folder_RL).Tag];
                Intent intent = new Intent(_Context as Activity, typeof(NavigationInFolder));
                intent.PutStringArrayListExtra(NavigationInFolder.PathIntentName, (_Context as Activity).Intent.GetStringArrayListExtra(NavigationInFolder.PathIntentName).ToList());
                intent.PutExtra("PreviousPage", "NavigationInFolder");
                intent.PutExtra(NavigationInFolder.PositionIntentName, folder.FilePath);
                intent.PutExtra(NavigationInFolder.LabelIntentName, folder.FileName);
                intent.PutExtra(NavigationInFolder.FolderTypeIntentName, (int)folder.Type);
                intent.PutExtra(NavigationInFolder.NodeIdIntentName, folder.NodeId);
                intent.PutExtra(NavigationInFolder.ContentIdIntentName, folder.NodeId);
                if (folder.Attachments != null)
                    intent.PutStringArrayListExtra(NavigationInFolder.ContentAttachmentsIntentName, folder.Attachments.Select(a => SerDes.ObjectToXmlString(a)).ToList());
                intent.PutExtra(NavigationInFolder.ReadonlyMode, (_Context as Activity).Intent.GetBooleanExtra(NavigationInFolder.ReadonlyMode, false));
                (_Context as Activity).StartActivityForResult(intent, 0);
                (_Context as Activity).OverridePendingTransition(Resource.Animation.Right_In, Resource.Animation.Left_Out);
            };

            return view;
        }

        /// <summary>
        /// Inflates a file row whose click sends attachment rows to OpenAttachment and dispatches
        /// other rows by lowercase extension; every case except images decrypts the file before
        /// opening it.
        /// </summary>
        async Task<View> OpenFile(View view, ViewGroup parent)
        {
            view = ((LayoutInflater)_Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.FileRowItem, parent, false);
            view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Click += async (s, arg) =>
            {
                var attachment = FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].Attachment;
                if (attachment != null)
                {
                    await OpenAttachment(attachment);
                    return;
                }
                var fileExtension = FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FileExtension.ToLower();

                switch (fileExtension)
                {
                    case "avi":
                    case "mp4":
                    case "mp3":
                        {
                            OpenAVI(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath);
                            break;
                        }
                    case "bmp":
                    case "gif":
                    case "png":
                    case "jpg":
                        {
                            // ImagePosition is set for every image row of a directory scan, and
                            // attachment rows returned above, so the cast finds a value here.
                            OpenImage(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath, (int)FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].ImagePosition);
                            break;
                        }
                    case "pdf":
                        {
                            OpenPDF(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath);
                            break;
                        }
                    case "doc":
                    case "docx":
                        {
                            OpenDOC(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath);
                            break;
                        }
                    case "xls":
                    case "xlsx":
                    case "xlsm":
                        {
                            OpenXLS(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath);
                            break;
                        }
                    case "dwg":
                    case "dxf":
                        {
                            OpenDWG(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath);
                            break;
                        }
                    case "htm":
                    case "html":
                        {
                            OpenHTML(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath);
                            break;
                        }

                    default:
                        {
                            // Other extensions are decrypted to a temp copy and offered to other
                            // apps through a view intent, using the MIME type Android maps to the
                            // extension; a failed decryption stops here.
                            var resultDecrypt = await DecryptFile(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath);
                            if (resultDecrypt == false)
                                return;
                            var intent = new Intent();
                            intent.SetAction(Intent.ActionView);
                            intent.SetDataAndType(Android.Net.Uri.Parse("file://" + (_Context as NavigationInFolder).fullFileUri), Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FileExtension));
                            (_Context as Activity).StartActivity(intent);
                            break;
                        }
                }
            };
            return view;
        }

        /// <summary>
        /// When AttachmentAvailability returns a message, the file is fetched first: the attachment
        /// is marked for download, the transfer is awaited, and the reloaded record replaces both
        /// the row's attachment and the local variable, so the later IndexOf finds the refreshed
        /// object. If a message remains, it is shown and nothing opens. Otherwise every attachment
        /// row, in display order, goes to OpenFileWithRevision, starting at the clicked one.
        /// </summary>
        async Task OpenAttachment(DB_Attachment attachment)
        {
            var attachmentRepo = new AttachmentDbRepoAsync(App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId));
            if (!string.IsNullOrEmpty(GuiHelper.AttachmentAvailability(attachment)))
            {
                // as the history's attachment list does: fetch the file, then open it when it has arrived
                Toast.MakeText(_Context, AppResources.Msg_Generic_downloading_file, ToastLength.Short).Show();
                await attachmentRepo.MarkAttachmentsToDownload(new List<int> { attachment.AttachmentId });
                await AppServices.Sync.StartAwaitableFileTransfer();
                var item = FolderList.First(i => i.Attachment == attachment);
                item.Attachment = attachment = await attachmentRepo.FindByAttachmentId(attachment.AttachmentId);
                item.FilePath = attachment.FullFilePath;
                string errMissingFile = GuiHelper.AttachmentAvailability(attachment);
                if (!string.IsNullOrEmpty(errMissingFile))
                {
                    Toast.MakeText(_Context, errMissingFile, ToastLength.Short).Show();
                    return;
                }
            }
            var attachments = FolderList.Where(i => i.Attachment != null).Select(i => i.Attachment).ToList();
            await FileManager.OpenFileWithRevision(_Context, attachments, attachments.IndexOf(attachment), attachmentRepo, callingObject.Intent.GetBooleanExtra(NavigationInFolder.ReadonlyMode, false));
        }

        /// <summary>
        /// Returns without opening anything when decryption fails.
        /// </summary>
        async void OpenAVI(string fileUri)
        {
            if (await DecryptFile(fileUri) == false)
                return;

            FileManager.OpenAVI(fileUri, _Context);

        }

        /// <summary>
        /// Opens the gallery over ImagesList starting at numberOfImage; no decryption happens here.
        /// </summary>
        void OpenImage(string fileUri, int numberOfImage)
        {
            FileManager.OpenImageGallery(ImagesList, numberOfImage, _Context);
        }

        /// <summary>
        /// Opens the decrypted temp copy from fullFileUri, not the source path.
        /// </summary>
        async void OpenDOC(string fileUri)
        {
            if (await DecryptFile(fileUri) == false)
                return;

            FileManager.OpenDOC((_Context as NavigationInFolder).fullFileUri, _Context);
        }

        async void OpenXLS(string fileUri)
        {
            if (await DecryptFile(fileUri) == false)
                return;

            FileManager.OpenXLS((_Context as NavigationInFolder).fullFileUri, _Context);
        }

        /// <summary>
        /// A missing source file returns silently, before any temp folder is made.
        /// </summary>
        async void OpenPDF(string fileUri)
        {
            if (!System.IO.File.Exists(fileUri))
                return;

            if (await DecryptFile(fileUri) == false)
                return;

            FileManager.OpenPDF((_Context as NavigationInFolder).fullFileUri, _Context, 0);
        }

        /// <summary>
        /// Each call makes a new dot-named folder under TempDataPath and a random file name ending
        /// in ".opr", and stores both on the page as tempPath and fullFileUri, which the open
        /// helpers read afterwards. Files under 10485760 bytes (10 × 1024 × 1024) are decrypted in
        /// memory and written out; larger ones are written by DecryptBigFile straight to the
        /// target. Both run through the page's UILockManager, and any exception, a missing source
        /// file included, is logged and gives false.
        /// </summary>
        async Task<bool> DecryptFile(string sourceFile)
        {
            try
            {
                var fileInfo = new FileInfo(sourceFile);
                AndroidEncryption decrypt = new AndroidEncryption();

                (_Context as NavigationInFolder).tempPath = System.IO.Path.Combine(App.Global.TempDataPath, "." + Guid.NewGuid());
                string fileName = Guid.NewGuid().ToString();

                if (!Directory.Exists((_Context as NavigationInFolder).tempPath))
                {
                    Directory.CreateDirectory((_Context as NavigationInFolder).tempPath);
                }

                if (fileInfo.Length < 10485760)
                {
                    var d = await callingObject.UILockManager.Execute(decrypt.DecryptFile(sourceFile));
                    (_Context as NavigationInFolder).fullFileUri = System.IO.Path.Combine((_Context as NavigationInFolder).tempPath, fileName+ ".opr");
                    System.IO.File.WriteAllBytes((_Context as NavigationInFolder).fullFileUri, d);
                }
                else
                {
                    (_Context as NavigationInFolder).fullFileUri = System.IO.Path.Combine((_Context as NavigationInFolder).tempPath, fileName + ".opr");
                    await callingObject.UILockManager.Execute(decrypt.DecryptBigFile(sourceFile, (_Context as NavigationInFolder).fullFileUri));
                }
            }
            catch (System.Exception e)
            {
                Logger.Logger.Default.Log(e.Message + e.StackTrace, LogType.Error);
                return false;
            }

            return true;


        }

        /// <summary>
        /// Like OpenDOC: decrypts to the temp copy, then opens fullFileUri as a drawing.
        /// </summary>
        async void OpenDWG(string fileUri)
        {
            if (await DecryptFile(fileUri) == false)
                return;

            FileManager.OpenDWG((_Context as NavigationInFolder).fullFileUri, _Context);
        }

        /// <summary>
        /// Like OpenDOC: decrypts to the temp copy, then opens fullFileUri as HTML.
        /// </summary>
        async void OpenHTML(string fileUri)
        {
            if (await DecryptFile(fileUri) == false)
                return;

            FileManager.OpenHTML((_Context as NavigationInFolder).fullFileUri, _Context);
        }
    }
}
