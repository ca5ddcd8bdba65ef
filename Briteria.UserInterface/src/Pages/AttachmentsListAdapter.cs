/*
 * Binds a list of attachments to Android list rows and turns taps on those rows into capture,
 * pick, open and delete actions. Items flagged IsAction become add rows, and their list position
 * (0 or 1) chooses between capturing new media and choosing existing media, according to
 * AttachmentsType. Other rows show a thumbnail or type icon plus a cloud or phone badge. Each row
 * stores its position in a Tag, so handlers wired once at inflation still act on the right item
 * after recycling. Camera, recorder and gallery requests are started on the parent activity, which
 * receives their results; picked files and deletions go into the parent's unsaved and deleted
 * collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Java.IO;
using Briteria.Common;
using static Briteria.Common.App;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UIEntities.Enums;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using Xamarin.Essentials;
using File = System.IO.File;
using Uri = Android.Net.Uri;

namespace Briteria.UserInterface.Pages
{
    internal class AttachmentsListAdapter : BaseAdapter
    {
        /// <summary>
        /// Values compared with AttachmentsType to choose what the add rows capture or pick; any
        /// other value falls to the file picker on the capture row and does nothing on the gallery
        /// row.
        /// </summary>
        private const int MediaTypePhoto = 4;
        private const int MediaTypeVideo = 5;
        private const int MediaTypeAudio = 7;

        /// <summary>
        /// Request codes passed with StartActivityForResult; the result comes back to the parent
        /// activity tagged with one of these, so each must stay distinct.
        /// </summary>
        private const int RequestTakePicture = 1;
        private const int RequestSelectPicture = 2;
        private const int RequestTakeVideo = 3;
        private const int RequestSelectVideo = 4;
        private const int RequestRecordSound = 5;
        private const int RequestAudioGallery = 6;

        /// <summary>
        /// Intent extra key under which the audio recorder screen is given the folder to save into.
        /// </summary>
        private const string ExtraRecorderFolderPath = "AudioRecorder_RecorderFolderPath";

        /// <summary>
        /// Owning activity: used as Context for inflation and drawables, as the target of
        /// StartActivityForResult, and for its ReadonlyMode flag and unsaved and deleted attachment
        /// collections.
        /// </summary>
        private ActivityAttachments _parent;
        /// <summary>
        /// Backing data for every row; positions here are the positions the list view asks for and
        /// the values stored in row Tags.
        /// </summary>
        private List<DB_Attachment> _attachmentList;

        public int AttachmentsType { get; set; }
        /// <summary>
        /// Dirty marker set whenever the list is changed through this adapter; nothing in the
        /// adapter clears it.
        /// </summary>
        public bool DataSetChanged { get; set; }
        /// <summary>
        /// Path handed to the camera app for the last capture, kept here because the capture result
        /// is delivered later to the parent activity rather than to the call that launched it.
        /// </summary>
        public string LastTargetFile { get; set; }
        /// <summary>
        /// When true, taps on attachment rows do nothing; OpenFile sets it before opening a file
        /// and the adapter itself never clears it.
        /// </summary>
        public bool IgnoreClick { get; set; }

        public AttachmentsListAdapter(ActivityAttachments parent)
        {
            _parent = parent;
            _attachmentList = new List<DB_Attachment>();
        }

        public override int Count => _attachmentList.Count;

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        /// <summary>
        /// Row ids are just positions, so an item's id changes when items before it are inserted or
        /// removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        /// <summary>
        /// Appends without refreshing unless asked, so callers adding many items can notify once at
        /// the end.
        /// </summary>
        public void AddAttachment(DB_Attachment attachment, bool notifyDataSetChanged = false)
        {
            _attachmentList.Add(attachment);
            DataSetChanged = true;
            if (notifyDataSetChanged)
                NotifyDataSetChanged();
        }
        /// <summary>
        /// Shifts later items up by one, so positions stored in existing row Tags are stale until
        /// the list is redrawn.
        /// </summary>
        public void InsertAttachment(int position, DB_Attachment attachment, bool notifyDataSetChanged = false)
        {
            _attachmentList.Insert(position, attachment);
            DataSetChanged = true;
            if (notifyDataSetChanged)
                NotifyDataSetChanged();
        }

        /// <summary>
        /// Item awaiting the Yes button of the delete dialog; shared by all rows and overwritten on
        /// every long press of an uploadable item, so the Yes handler removes whichever item was
        /// set last.
        /// </summary>
        private DB_Attachment _attToBeRemoved;
        /// <summary>
        /// Builds or reuses a row and fills it for _attachmentList[position]. Action rows and
        /// attachment rows use different layouts, so a recycled view is checked for the expected
        /// container id and replaced if it is the other kind.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = null;

            // If there are no Views that were created for recycling
            // create a new view from the View XML
            if (convertView == null)
            {
                // Action rows inflate attachment_item, others LocalMediaFile; CreateAddView awaits
                // nothing outside its click handler, so its task is already finished and .Result
                // does not block.
                if (_attachmentList[position].IsAction)
                {
                    view = CreateAddView(position, parent).Result;
                }
                else
                {
                    view = CreateAttachmentView(position, parent);
                }
            }
            else
            {
                view = convertView;
            }

            // History mode changes both the badge rules and the icon shown for files not yet
            // downloaded.
            bool isFromHistory = !String.IsNullOrEmpty(PreviousPage.MyPreviousPage) && PreviousPage.MyPreviousPage.Equals("HistoryActivityDetails");

            // Add new attachment
            if (_attachmentList[position].IsAction)
            {
                if (view.FindViewById<LinearLayout>(Resource.Id.llIsAction) == null)
                {
                    view = CreateAddView(position, parent).Result;
                }
                // The click handler reads this Tag to choose capture (0) or gallery pick (1), so
                // only action items at positions 0 and 1 do anything when tapped.
                view.FindViewById<LinearLayout>(Resource.Id.llIsAction).Tag = position;
                view.FindViewById<TextView>(Resource.Id.tvMedia).Text = _attachmentList[position].FileName;
                view.FindViewById<ImageView>(Resource.Id.iv_media).SetImageResource(Resource.Drawable.ic_add_48dp);
            }
            // Exist attachment
            else
            {
                if (view.FindViewById<LinearLayout>(Resource.Id.llAttachment) == null)
                {
                    view = CreateAttachmentView(position, parent);
                }
                // The stored position lets the click and long-click handlers, wired once at
                // inflation, find the current item after the view is recycled for another row.
                view.FindViewById<LinearLayout>(Resource.Id.llAttachment).Tag = position;
                view.FindViewById<TextView>(Resource.Id.tvAttachment).Text = _attachmentList[position].FileName;
                // Reads the item back through the Tag just set, so att is the same item as
                // _attachmentList[position].
                var att = _attachmentList[(int) view.FindViewById<LinearLayout>(Resource.Id.llAttachment).Tag];

                // Slot 0 is the main icon shown in iv_media; slot 1 is the badge for
                // imgAnnotation, left null to hide it.
                Drawable[] drawables = new Drawable[2];
                // In history mode a badge appears only for items with a server id whose file is on
                // the device: cloud when nothing is pending upload, phone when it still is.
                if (isFromHistory)
                {
                    if (att.AttachmentId != 0 && att.FileLocalAvailable)
                    {
                        if (!att.ToUpload)
                        {
                            drawables[1] = ContextCompat.GetDrawable(_parent, Resource.Drawable.ic_cloud_36dp); ;
                        }
                        else
                        {
                            drawables[1] = ContextCompat.GetDrawable(_parent, Resource.Drawable.ic_smartphone_36dp);
                        }
                    }
                    else
                    {
                        drawables[1] = null;
                    }
                }
                else
                {
                    // Outside history, a server id with no pending upload shows the cloud badge;
                    // everything else, including new items with AttachmentId 0, shows the phone.
                    if (att.AttachmentId != 0 && !att.ToUpload)
                    {
                        drawables[1] = ContextCompat.GetDrawable(_parent, Resource.Drawable.ic_cloud_36dp); ;
                    }
                    else
                    {
                        drawables[1] = ContextCompat.GetDrawable(_parent, Resource.Drawable.ic_smartphone_36dp);
                    }
                }


                // The extension picks the icon and is compared in lower case, so "PHOTO.JPG"
                // matches ".jpg"; a name with no extension gives an empty string and falls to the
                // default clip icon.
                string ext = System.IO.Path.GetExtension(att.FileName) ?? String.Empty;
                switch (ext.ToLower())
                {
                    case ".amr":
                    case ".mp3":
                    case ".3gpp":
                        var attach = _attachmentList[position];
                        // Audio gets a play icon only when the file really exists at FullFilePath;
                        // otherwise it gets a no-sound icon.
                        if (attach.FileLocalAvailable && !String.IsNullOrEmpty(attach.FullFilePath) && File.Exists(attach.FullFilePath))
                        {
                            drawables[0] = ContextCompat.GetDrawable(_parent, Resource.Drawable.ADEpLaY_BIG);
                        }
                        else
                        {
                            drawables[0] = ContextCompat.GetDrawable(_parent, Resource.Drawable.no_sound_48dp);
                        }
                        break;
                    case ".avi":
                    case ".mp4":
                    case ".mkv":
                    case ".3gp":
                        // Video not on the device shows one icon, and video flagged local but
                        // missing on disk shows another; an existing file still to be uploaded
                        // gets a real frame thumbnail, and an already uploaded one gets a generic
                        // video icon.
                        if (att.FileLocalAvailable)
                        {
                            if (String.IsNullOrEmpty(att.FullFilePath) || !File.Exists(att.FullFilePath))
                            {
                                drawables[0] = ContextCompat.GetDrawable(_parent, Resource.Drawable.no_video_48dp);
                            }
                            else
                            {
                                if (att.ToUpload)
                                {
                                    Bitmap frame = null;
                                    string nomedir = System.IO.Path.GetFileNameWithoutExtension(att.FileName);
                                    // The thumbnail is cached under the file name without its
                                    // extension, so "clip.mp4" is cached as clip.png in
                                    // Global.TempDataPath.
                                    string thumbFilename = System.IO.Path.Combine(Global.TempDataPath, nomedir) + ".png"; ;

                                    if (File.Exists(thumbFilename))
                                    {
                                        frame = BitmapFactory.DecodeFile(thumbFilename);
                                    }
                                    else
                                    {
                                        // Extracts a frame and writes it to the cache, so later
                                        // binds decode the small PNG instead of reading the video
                                        // again.
                                        frame = ThumbnailUtils.CreateVideoThumbnail(att.FullFilePath, ThumbnailKind.MiniKind);

                                        if (frame != null)
                                        {
                                            byte[] bitmapData;
                                            using (var stream = new System.IO.MemoryStream())
                                            {
                                                // PNG is lossless, so the quality argument 0 does
                                                // not lower the image quality.
                                                frame.Compress(Bitmap.CompressFormat.Png, 0, stream);
                                                bitmapData = stream.ToArray();
                                            }
                                            File.WriteAllBytes(thumbFilename, bitmapData);
                                        }
                                    }

                                    // If no frame could be extracted, frame is null and the
                                    // drawable has no bitmap.
                                    drawables[0] = new BitmapDrawable(frame);
                                }
                                else
                                {
                                    drawables[0] = ContextCompat.GetDrawable(_parent, Resource.Drawable.video_48dp);
                                }
                            }
                        }
                        else
                        {
                            drawables[0] = ContextCompat.GetDrawable(_parent, Resource.Drawable.yes_video_48dp);
                        }
                        break;
                    case ".bmp":
                    case ".gif":
                    case ".png":
                    case ".jpg":
                    case ".jpeg":
                    case ".tiff":
                        // first thing is first: clear recycled image or will be used previous image 
                        if (view.FindViewById<ImageView>(Resource.Id.iv_media) != null && view.FindViewById<ImageView>(Resource.Id.iv_media).Drawable != null)
                            view.FindViewById<ImageView>(Resource.Id.iv_media).Drawable.Dispose();

                        // Images also need SdCardHelper.LocalEncryptedFileExist to succeed;
                        // otherwise an error icon is shown.
                        if (att.FileLocalAvailable && !String.IsNullOrEmpty(att.FullFilePath) && SdCardHelper.LocalEncryptedFileExist(att))
                        {
                            string pathToImage = null;
                            // Uploaded images are read from ThumbFilePath if it is set, otherwise
                            // decrypted through CryptoHelper and read from the decrypted output; a
                            // failed decryption leaves pathToImage null, which shows the error
                            // icon.
                            if (!_attachmentList[position].ToUpload)
                            {
                                if (!string.IsNullOrEmpty(att.ThumbFilePath))
                                    pathToImage = att.ThumbFilePath;
                                else
                                {
                                    DecryptionResult res = CryptoHelper.DecryptAttachment(att);
                                    if (res.Success)
                                        pathToImage = res.DestinationFile;
                                }
                            }
                            else
                            {
                                // Images still to be uploaded are read straight from their
                                // thumbnail or full path, with no decryption.
                                if (!string.IsNullOrEmpty(att.ThumbFilePath))
                                    pathToImage = att.ThumbFilePath;
                                else
                                    pathToImage = att.FullFilePath;
                            }

                            if (!string.IsNullOrEmpty(pathToImage))
                            {
                                // Requests a bitmap sized for a 100 dp square, converted to pixels
                                // for this screen's density.
                                var realImage = PlatformHelper.DecodeSampledBitmapFromFile(pathToImage, PlatformHelper.ConvertDpToPixel(100.0f, _parent), PlatformHelper.ConvertDpToPixel(100.0f, _parent));
                                drawables[0] = new BitmapDrawable(realImage);
                            }
                            else
                            {
                                drawables[0] = ContextCompat.GetDrawable(_parent, Resource.Drawable.ic_image_error_48dp);
                            }
                        }
                        else
                        {
                            drawables[0] = ContextCompat.GetDrawable(_parent, Resource.Drawable.ic_image_error_48dp);
                        }
                        break;
                    case ".pdf":
                        drawables[0] = ContextCompat.GetDrawable(_parent, Resource.Drawable.file_pdf_print_36dp);
                        break;
                    case ".doc":
                    case ".docx":
                    case ".txt":
                        drawables[0] = ContextCompat.GetDrawable(_parent, Resource.Drawable.ic_description_black_48dp);
                        break;
                    case ".xls":
                    case ".xlsx":
                    case ".xlsm":
                        drawables[0] = ContextCompat.GetDrawable(_parent, Resource.Drawable.ic_grid_on_black_48dp);
                        break;
                    case ".dwg":
                    case ".dxf":
                        drawables[0] = ContextCompat.GetDrawable(_parent, Resource.Drawable.ic_image_black_48dp);
                        break;
                    case ".htm":
                    case ".html":
                        drawables[0] = ContextCompat.GetDrawable(_parent, Resource.Drawable.ic_explore_black_48dp);
                        break;
                    default:
                        drawables[0] = ContextCompat.GetDrawable(_parent, Resource.Drawable.Attachment_clip);
                        break;
                }

                // Se estou na atividade em historico (History) e o ficheiro não está descarregado
                if (isFromHistory && !att.FileLocalAvailable)
                {
                    if (!att.ToDownload)
                    {
                        drawables[0] = ContextCompat.GetDrawable(_parent, Resource.Drawable.ic_download_attachment_48dp);
                    }
                    else
                    {
                        drawables[0] = ContextCompat.GetDrawable(_parent, Resource.Drawable.ic_downloading);
                    }
                }

                view.FindViewById<ImageView>(Resource.Id.iv_media).SetImageDrawable(drawables[0]);

                // drawables always has length 2, so only the null check decides whether the badge
                // is shown; Gone also hides a badge left over from a recycled row.
                if (drawables.Length > 1 && drawables[1] != null)
                {
                    view.FindViewById<ImageView>(Resource.Id.imgAnnotation).Visibility = ViewStates.Visible;
                    view.FindViewById<ImageView>(Resource.Id.imgAnnotation).SetImageDrawable(drawables[1]);
                }
                else
                {
                    view.FindViewById<ImageView>(Resource.Id.imgAnnotation).Visibility =
                        ViewStates.Gone;
                }
            }

            return view;
        }

        /// <summary>
        /// Returns true when at least one activity can handle the image capture intent as a default
        /// action; with none, the photo row does nothing.
        /// </summary>
        private bool IsThereAnAppToTakePictures()
        {
            var intent = new Intent(MediaStore.ActionImageCapture);
            IList<ResolveInfo> availableActivities =
                _parent.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }
        /// <summary>
        /// Returns a subfolder of the shared Pictures directory, creating it on first use;
        /// Directory.CreateDirectory also creates any missing parents.
        /// </summary>
        private string CreateDirectoryForPictures()
        {
            string dir = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath, "Opera");
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            return dir;
        }

        /// <summary>
        /// Same check as IsThereAnAppToTakePictures, for the video capture intent.
        /// </summary>
        private bool IsThereAnAppToTakeVideos()
        {
            var intent = new Intent(MediaStore.ActionVideoCapture);
            IList<ResolveInfo> availableActivities = _parent.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }
        /// <summary>
        /// Movies-directory counterpart of CreateDirectoryForPictures.
        /// </summary>
        private string CreateDirectoryForVideos()
        {
            string dir = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryMovies).AbsolutePath, "Opera");
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            return dir;
        }

        /// <summary>
        /// Music-directory counterpart, passed to the audio recorder as its save folder.
        /// </summary>
        private string CreateDirectoryForAudios()
        {
            string dir = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryMusic).AbsolutePath, "Opera");
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            return dir;
        }

        /// <summary>
        /// Click listener that sends the user to the system settings screen for granting this app
        /// all-files access.
        /// </summary>
        internal class MyClickHandler : Java.Lang.Object, View.IOnClickListener
        {
            private ActivityAttachments mainActivity;

            public MyClickHandler()
            {

            }
            public MyClickHandler(ActivityAttachments mainActivity)
            {
                this.mainActivity = mainActivity;
            }

            public void OnClick(View v)
            {
                try
                {
                    // First tries the per-app settings page by passing this package as a package:
                    // URI.
                    var uri = Uri.Parse("package:" + Application.Context.ApplicationInfo.PackageName);
                    var intent = new Intent("android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION", uri);
                    mainActivity.StartActivity(intent);
                }
                catch (Exception)
                {
                    // If that launch throws, retries the same settings action without the package
                    // URI.
                    var intent = new Intent();
                    intent.SetAction("android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION");
                    mainActivity.StartActivity(intent);
                }
            }
        }

        /// <summary>
        /// Inflates an add row and wires its click handler. Nothing before the return is awaited,
        /// so the returned task is already finished; all async work happens inside the handler.
        /// </summary>
        private async Task<View> CreateAddView(int position, ViewGroup parent)
        {
            var view = ((LayoutInflater)_parent.GetSystemService("layout_inflater")).Inflate(Resource.Layout.attachment_item, parent, false);

            // The handler is attached once per inflated view and reads the row's Tag at click
            // time, so it follows the row's current position.
            view.FindViewById<LinearLayout>(Resource.Id.llIsAction).Click += async (sender, arg) =>
            {
                // Não permitir adicionar anexos em :
                // - história de passos
                // - detalhe técnico de atividade
                if (!String.IsNullOrEmpty(PreviousPage.MyPreviousPage))
                {
                    if (PreviousPage.MyPreviousPage.Equals("HistoryActivityDetails") || PreviousPage.MyPreviousPage.Equals("ActivityDetails"))
                    {
                        if (PreviousPage.MyPreviousPage.Equals("HistoryActivityDetails"))
                        {
                            Toast.MakeText(_parent, AppResources.Mgs_ActivityAttachment_no_add_file_to_hist, ToastLength.Short).Show();
                        }

                        if (PreviousPage.MyPreviousPage.Equals("ActivityDetails"))
                        {
                            Toast.MakeText(_parent, AppResources.Mgs_ActivityAttachment_no_add_file_to_activity_detail, ToastLength.Short).Show();
                        }
                        return;
                    }
                }

                // Take photography, video or audio
                if ((int) view.FindViewById<LinearLayout>(Resource.Id.llIsAction).Tag == 0)
                {
                    // Dar nome á imagem com base na data
                    var myNow = DateTime.Now.ToString("yyyyMMdd-HHmmss");

                    switch (AttachmentsType)
                    {
                        // Focografia
                        case MediaTypePhoto:
                            // When no camera app exists, nothing happens and no message is shown.
                            if (IsThereAnAppToTakePictures())
                            {
                                var picfile = System.IO.Path.Combine(CreateDirectoryForPictures(),
                                string.Format("OperaPhoto_{0}.jpg", myNow));

                                // Recorded before launching, so the result handling can find the
                                // file the camera was told to write.
                                LastTargetFile = picfile;

                                Java.IO.File file = new Java.IO.File(LastTargetFile);

                                var intent = new Intent(MediaStore.ActionImageCapture);

                                // The camera is told to write its output to the URI built from
                                // LastTargetFile.
                                intent.PutExtra(MediaStore.ExtraOutput, FileManager.GetUriForFile(Android.App.Application.Context, file));
                                _parent.StartActivityForResult(intent, RequestTakePicture);
                            }

                            break;
                        // Video
                        case MediaTypeVideo:
                            if (IsThereAnAppToTakeVideos())
                            {
                                var videofile = System.IO.Path.Combine(CreateDirectoryForVideos(),
                                    string.Format("OperaVideo_{0}.3gp", myNow));

                                LastTargetFile = videofile;

                                Java.IO.File file2 = new Java.IO.File(LastTargetFile);

                                var intent2 = new Intent(MediaStore.ActionVideoCapture);

                                intent2.PutExtra(MediaStore.ExtraOutput, FileManager.GetUriForFile(Android.App.Application.Context, file2));
                                _parent.StartActivityForResult(intent2, RequestTakeVideo);
                            }

                            break;
                        // Audio
                        case MediaTypeAudio:
                            // Audio is recorded by the app's own AudioRecorder activity, which
                            // receives a target folder through the extra rather than a file path.
                            var audioFolder = CreateDirectoryForAudios();
                            var intentAudio = new Intent(_parent, typeof(AudioRecorder));
                            intentAudio.PutExtra(ExtraRecorderFolderPath, audioFolder);
                            _parent.StartActivityForResult(intentAudio, RequestRecordSound);

                            break;

                        // Other files
                        default:
                            // Returns null when the user cancels the picker, in which case nothing
                            // is added.
                            var fileResult = await Xamarin.Essentials.FilePicker.PickAsync();
                            if (fileResult == null)
                                return;

                            // A picked file becomes an item at once, flagged for upload and
                            // pointing at the picker's path; unlike camera results, it needs no
                            // activity result.
                            var newAttachment = new DB_Attachment
                            {
                                AttachmentId = 0, //the correct id for new attachments using offline mode, in online mode will be the id return by storage at upload time
                                FileLocalAvailable = true, //we have it available
                                ToUpload = true,
                                FileName = fileResult.FileName,
                                FullFilePath = fileResult.FullPath
                            };
                            // Also tracked in the parent's unsaved list; the delete handler
                            // removes it from there if it is deleted while its Id is still 0.
                            _parent._unsavedAttachments.Add(newAttachment);
                            // AddAttachment is called without notification and
                            // NotifyDataSetChanged follows, so the list redraws once with the new
                            // row.
                            AddAttachment(newAttachment);
                            NotifyDataSetChanged();

                            break;
                    }
                }
                else if ((int) view.FindViewById<LinearLayout>(Resource.Id.llIsAction).Tag == 1)
                {
                    // Select Image from Gallery
                    switch (AttachmentsType)
                    {
                        // Focografia
                        case MediaTypePhoto:
                            // The public Pictures path is given as the data URI with an image MIME
                            // filter; the chooser lets the user pick which app handles it.
                            var pickerPictureUri = Android.Net.Uri.Parse(Android.OS.Environment
                                .GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures)
                                .AbsolutePath);
                            var inte = new Intent(Intent.ActionPick);
                            inte.SetDataAndType(pickerPictureUri, "image/*");
                            _parent.StartActivityForResult(
                                Intent.CreateChooser(inte, AppResources.AttachmentOperation_select_picture),
                                RequestSelectPicture);
                            break;
                        // Video
                        case MediaTypeVideo:
                            var video = Android.Net.Uri.Parse(Android.OS.Environment
                                .GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryMovies)
                                .AbsolutePath);
                            var inte1 = new Intent(Intent.ActionPick);
                            inte1.SetDataAndType(video, "video/*");
                            _parent.StartActivityForResult(
                                Intent.CreateChooser(inte1, AppResources.AttachmentOperation_select_video),
                                RequestSelectVideo);
                            break;
                        // Audio
                        case MediaTypeAudio:
                            var music = Android.Net.Uri.Parse(Android.OS.Environment
                                .GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryMusic)
                                .AbsolutePath);
                            // Audio uses GetContent rather than Pick, so any app offering audio
                            // content can answer.
                            var intent2 = new Intent(Intent.ActionGetContent);
                            intent2.SetDataAndType(music, "audio/*");
                            _parent.StartActivityForResult(
                                Intent.CreateChooser(intent2, AppResources.AttachmentOperation_select_audio),
                                RequestAudioGallery);
                            break;
                    }
                }
            };

            return view;
        }

        /// <summary>
        /// Inflates a row for an existing attachment and wires a long click (info or delete) and a
        /// click (open).
        /// </summary>
        private View CreateAttachmentView(int position, ViewGroup parent)
        {
            AttachmentDbRepoAsync attachmentRepo = new AttachmentDbRepoAsync(App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId));
            DB_Attachment attachment = _attachmentList[position];

            var view = ((LayoutInflater)_parent.GetSystemService("layout_inflater")).Inflate(Resource.Layout.LocalMediaFile, parent, false);

            view.FindViewById<LinearLayout>(Resource.Id.llAttachment).LongClick += (sender, arg) =>
            {
                // Read-only screens allow neither the info dialog nor deletion.
                if (_parent.ReadonlyMode)
                    return;

                int pos = (int)view.FindViewById<LinearLayout>(Resource.Id.llAttachment).Tag;
                // Set up the buttons
                Button bt1ok = new Button(_parent);
                bt1ok.Text = AppResources.ButtonGeneric_ok;

                // Items already uploaded cannot be deleted here; the long press only shows their
                // file name with an OK button.
                if (!_attachmentList[pos].ToUpload) //Build the popup with the filename                     
                {
                    new UAlertDialog(_parent, _attachmentList[pos].FileName, bt1ok, false);
                }
                else
                {
                    Button bt2yes = new Button(_parent);
                    bt2yes.Text = AppResources.ButtonGeneric_yes;

                    Button bt3no = new Button(_parent);
                    bt3no.Text = AppResources.ButtonGeneric_no;

                    _attToBeRemoved = _attachmentList[pos];
                    // Removal happens only on Yes; the No button has no handler attached.
                    bt2yes.Click += (sender1, arg1) =>
                {
                    _attachmentList.Remove(_attToBeRemoved);
                    // Items with a stored Id are reported to the parent's deleted list by that Id;
                    // items with Id 0 exist only in memory and are just dropped from the unsaved
                    // list.
                    if (_attToBeRemoved.Id != 0)
                    {
                        _parent._deletedAttachments.Add(_attToBeRemoved.Id);
                    }
                    else if (_parent._unsavedAttachments.Contains(_attToBeRemoved))
                    {
                        _parent._unsavedAttachments.Remove(_attToBeRemoved);
                    }

                    DataSetChanged = true;
                    NotifyDataSetChanged();
                };

                    new UAlertDialog(_parent, Resource.Drawable.ic_information_48dp, _attToBeRemoved.FileName, AppResources.Msg_ActivityAttachment_do_you_want_delete,
                        bt2yes, bt3no, false);
                }
            };

            // The handler is async because opening a file is awaited; the IgnoreClick check comes
            // first so blocked taps do no work.
            view.FindViewById<LinearLayout>(Resource.Id.llAttachment).Click += async (sender, arg) =>
            {
                if (IgnoreClick)
                    return;

                int pos = (int)view.FindViewById<LinearLayout>(Resource.Id.llAttachment).Tag;
                await OpenFile(view, pos);
            };

            return view;
        }

        /// <summary>
        /// Opens the attachment at position. If its file is not available, it either queues a
        /// download (history mode) or shows the availability message.
        /// </summary>
        private async Task OpenFile(View view, int position)
        {
            DB_Attachment attach = _attachmentList[position];
            AttachmentDbRepoAsync attachmentRepo = new AttachmentDbRepoAsync(App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId));

            // A null or empty result means the file can be opened; anything else is the message to
            // show.
            string errMissingFile = GuiHelper.AttachmentAvailability(attach);
            if (!string.IsNullOrEmpty(errMissingFile))
            {
                if (!String.IsNullOrEmpty(PreviousPage.MyPreviousPage) && PreviousPage.MyPreviousPage.Equals("HistoryActivityDetails"))
                {
                    // In history mode a missing file is marked for download by its server
                    // AttachmentId and the file transfer is started, with the row icon switched to
                    // downloading at once instead of waiting for a rebind.
                    var ids = new List<int>() { attach.AttachmentId };
                    Toast.MakeText(_parent, AppResources.Msg_Generic_downloading_file, ToastLength.Short).Show();
                    view.FindViewById<ImageView>(Resource.Id.iv_media).SetImageDrawable(ContextCompat.GetDrawable(_parent, Resource.Drawable.ic_downloading));
                    await attachmentRepo.MarkAttachmentsToDownload(ids);
                    AppServices.Sync.StartFileTransfer(0);
                }
                else
                {
                    Toast.MakeText(_parent, errMissingFile, ToastLength.Short).Show();
                }
                return;
            }

            // Set before the await, so taps arriving while the file opens are ignored by the click
            // handler.
            IgnoreClick = true;
            // Receives the whole list and the position rather than a single item, along with the
            // repository and the read-only flag.
            await FileManager.OpenFileWithRevision(_parent, _attachmentList, position, attachmentRepo, _parent.ReadonlyMode);
        }

    }
}
