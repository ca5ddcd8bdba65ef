/*
 * Shows one or more images full screen from data in the launching intent: either a list of image
 * paths or a list of XML-serialized FileData records. In gallery mode the viewer is given the
 * whole list and a start index, the user can swipe between images, and a counter view shows the
 * current position. Otherwise only the first image is shown. The Modify handler finds the
 * attachment behind the current image, prepares a file and starts an external edit intent. Before
 * it does, it stores the file's write time, a revision count and the attachment id in
 * Datastore.Globals. Closing the page by OnBack or by destruction releases the viewer's image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Exception = System.Exception;
using Briteria.Storage.Entities;
using Briteria.Common;
using Briteria.Storage.Repositories;
using static Briteria.Storage.SerDes;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using Orientation = Android.Widget.Orientation;
using File = System.IO.File;
using Uri = Android.Net.Uri;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Image to full screen", Theme = "@style/Theme.NoTitle", Icon= "@drawable/BriteriaLogo_ind")]
    internal class ImageFullScreen : UActivity
    {
        /// <summary>
        /// Boolean extra, false by default. When true the viewer gets every image and flinging is
        /// enabled; when false only the first image is used.
        /// </summary>
        public const string GalleryModeIntentName = "ImageFullScreen_GalleryMode";

        public const string ImagePathsIntentName = "ImageFullScreen_ImagePaths";
        public const string ImageIdsIntentName = "ImageFullScreen_ImageIds";
        /// <summary>
        /// String-list extra of XML-serialized FileData objects; it is read only when
        /// ImagePathsIntentName is absent.
        /// </summary>
        public const string ImageInfosIntentName = "ImageFullScreen_ImageInfos";
        /// <summary>
        /// Zero-based start index. The counter shows it plus one, e.g. index 2 of five images gives
        /// "3/5".
        /// </summary>
        public const string StartImageIndex = "ImageFullScreen_StartImageIndex";
        /// <summary>
        /// Boolean extra, true by default; when false the counter view is hidden in gallery mode.
        /// </summary>
        public const string ShowImageNumberIntentName = "ImageFullScreen_ShowImageNumber";

        private TextView _imageNumberView;
        private UGen_ImageViewer _imageViewer;
        private int _imageNumber;
        /// <summary>
        /// Filled only in the path-based mode.
        /// </summary>
        private IList<string> _images;
        /// <summary>
        /// Filled only in the FileData mode; the Modify handler indexes into it.
        /// </summary>
        private List<FileData> _imageInfos;
        protected override int TopLayoutResourceId()
        {
            return 0;
        }

        /// <summary>
        /// Releases the viewer's image and reports Canceled to the caller with no result data.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            
            _imageViewer.DeleteImage();

            SetResult(Result.Canceled);
            Finish();
        }


        /// <summary>
        /// Releases the image here as well, so it is freed even when the activity ends without
        /// going through OnBack.
        /// </summary>
        protected override void OnDestroy()
        {
            _imageViewer.DeleteImage();
            
            base.OnDestroy();
        }

        /// <summary>
        /// On every return to the foreground, the broadcast receiver is re-pointed at this activity
        /// and the network status is refreshed.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }

        private List<DB_Attachment> _unsavedAttachments = new List<DB_Attachment>();

        protected override void OnCreate(Bundle bundle)
        {
            (Application as UnhandledExceptionApplication).CurrentActivity = this;

            base.OnCreate(bundle);
            SetContentView(Resource.Layout.ImageFullScreen);
            Init(null);

            _imageNumberView = FindViewById<TextView>(Resource.Id.imageFullScreen_number);
            _imageViewer = FindViewById<UGen_ImageViewer>(Resource.Id.imageFullScreen_image);
            // Reset to 0 on each open; the Modify handler sets it to the chosen attachment's Id
            // just before starting the editor.
            Datastore.Globals.attIdForResult = 0;
            var closeBtn = FindViewById<ImageButton>(Resource.Id.imageFullScreen_close);
            closeBtn.Click += (sender, arg) =>
            {
                OnBack();
            };
            var galleryMode = Intent.GetBooleanExtra(GalleryModeIntentName, false);

            // Swiping between images is enabled only in gallery mode.
            _imageViewer.DisableOnFling = !galleryMode;

            if (Intent.HasExtra(ImagePathsIntentName))
            {
                _images = Intent.GetStringArrayListExtra(ImagePathsIntentName);
                _imageNumber = Intent.GetIntExtra(StartImageIndex, 0);

                if (galleryMode)
                {
                    _imageViewer.SetImagesURI(_images, _imageNumber);

                    if (Intent.GetBooleanExtra(ShowImageNumberIntentName, true))
                    {
                        _imageNumberView.Text = $"{_imageNumber + 1}/{_images.Count}";
                        // The viewer receives the counter view so it can keep it current while the
                        // user swipes; the Modify handler later parses this text to find the
                        // selected image.
                        _imageViewer.SetNumberControl(_imageNumberView);
                    }
                    else
                        _imageNumberView.Visibility = ViewStates.Gone;
                }
                else
                {
                    // Outside gallery mode only the first path is displayed.
                    _imageViewer.SetImageURI(Uri.Parse("content://" + _images[0]));
                }
            }
            else
            {
                _imageInfos = new List<FileData>();
                foreach (string xmlString in Intent.GetStringArrayListExtra(ImageInfosIntentName))
                {
                    // The encoding reported by the deserializer is received here but not used.
                    var pos = XmlEncoding.Unknown;
                    _imageInfos.Add(xmlString.XmlStringToObject<FileData>(out pos));
                }
                _imageNumber = Intent.GetIntExtra(StartImageIndex, 0);

                if (galleryMode)
                {
                    _imageViewer.SetImageInfos(_imageInfos.Select(i => ImageInfo.FromFileData(i)).ToList(), _imageNumber);

                    if (Intent.GetBooleanExtra(ShowImageNumberIntentName, true))
                    {
                        _imageNumberView.Text = $"{_imageNumber + 1}/{_imageInfos.Count}";
                        _imageViewer.SetNumberControl(_imageNumberView);
                    }
                    else
                        _imageNumberView.Visibility = ViewStates.Gone;
                }
                else
                {
                    // In single-image mode the file name replaces the counter, and the Modify
                    // button is hidden.
                    _imageViewer.SetImageInfo(ImageInfo.FromFileData(_imageInfos[0]));
                    if (_imageInfos != null && _imageInfos.Any())
                    {
                        _imageNumberView.Text = _imageInfos[0].FileName;
                    }
                    else
                    {
                        _imageNumberView.Visibility = ViewStates.Gone;
                    }
                   
                    FindViewById<Button>(Resource.Id.imageFullScreen_Modify).Visibility = ViewStates.Gone;
                }
            }

            var modifyBtn = FindViewById<Button>(Resource.Id.imageFullScreen_Modify);
            modifyBtn.Click += (sender, arg) =>
            {
                try
                {
                    var fileData = new FileData();
                    var selectedImageId = 0;

                    if (galleryMode)
                    {
                        // Takes the 1-based number before the slash in the counter. For example,
                        // "3/5" gives 3, which selects _imageInfos[2].
                        selectedImageId =Convert.ToInt32(_imageNumberView.Text.Split('/')[0]);
                        fileData = _imageInfos[selectedImageId - 1];
                    }
                    else
                    {
                        fileData = _imageInfos[0];
                    }

                    // Looks up the attachment by FileDataId and FileName in the current user's
                    // database. A null result leads to the "no modify file" toast below.
                    var selectAtt = new AttachmentDbRepo(App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId)).FindAttByFileDataId(fileData.FileDataId, fileData.FileName);
                    var tempPath = Path.Combine(Android.App.Application.Context.GetExternalFilesDir("data").AbsolutePath, "Temp/Decr");

                    if (!Directory.Exists(tempPath))
                    {
                        Directory.CreateDirectory(tempPath);
                    }
                    // Lists every file under Temp/Decr, including subfolders; the loop below
                    // matches them by file name only.
                    string[] allfiles = Directory.GetFiles(tempPath, "*.*", SearchOption.AllDirectories);

                    if (selectAtt != null)
                    {
                        string tempAttpath = string.Empty;
                        // For attachments with AttachmentId > 0, each matching temp file is copied
                        // beside itself with a "1_" prefix, overwriting any earlier copy. For
                        // example, …/Temp/Decr/a/photo.jpg becomes …/Temp/Decr/a/1_photo.jpg, and
                        // the path of the last match is the one opened.
                        if (selectAtt.AttachmentId > 0)
                        {
                            foreach (var files in allfiles)
                            {
                                if (Path.GetFileName(files).Equals(selectAtt.FileName))
                                {
                                    var newtempUrl = files.TrimEnd('/');
                                    tempAttpath = Path.Combine(newtempUrl.Remove(newtempUrl.LastIndexOf('/') + 1),"1_"+selectAtt.FileName);
                                    File.Copy(files, tempAttpath, true);
                                }
                            }
                        }
                        Intent intent = new Intent();
                        intent.SetAction(Intent.ActionEdit);
                        
                        if (selectAtt.AttachmentId > 0)
                        {
                            // The editor opens the "1_" copy. Its write time is kept in
                            // Datastore.Globals as the value from before editing.
                            intent.SetDataAndType(Uri.Parse("content://" + tempAttpath), "image/*");
                            Datastore.Globals.GetLastWriteTime = File.GetLastWriteTime(tempAttpath);    
                        }
                        else
                        {
                            // Attachments without a positive AttachmentId are opened in place from
                            // FullFilePath.
                            intent.SetDataAndType(Uri.Parse("content://" + selectAtt.FullFilePath), "image/*");
                            Datastore.Globals.GetLastWriteTime = File.GetLastWriteTime(selectAtt.FullFilePath); 
                        }
                        Datastore.Globals.GetMaxRevision = GetMaxRevision(selectAtt.FileName, Datastore.Globals.attachmentList);
                        Datastore.Globals.attIdForResult = selectAtt.Id;
                        // The attachment's Id doubles as the request code, so the returning result
                        // can be tied to this attachment.
                        StartActivityForResult(intent, selectAtt.Id);
                    }
                    else
                    {
                        Toast.MakeText(this, AppResources.Msg_ImageFullScreeen_no_modify_file, ToastLength.Long).Show();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the lookup, the copy or the launch is shown as a toast, and
                    // the page stays open.
                    Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                }
            };
        }

        /// <summary>
        /// Counts the entries in listAtt that share a base name with filename. A name containing
        /// "Rev" loses its last two "_"-separated segments before the extension: "photo_Rev_2.jpg"
        /// goes to "photo_Rev.jpg" and then to "photo.jpg". With the list ["photo.jpg",
        /// "photo_Rev_1.jpg", "other.jpg"] and filename "photo_Rev_1.jpg", the first two match, so
        /// the result is 2. The "Rev" check is case-sensitive.
        /// </summary>
        private int GetMaxRevision(string filename, List<DB_Attachment> listAtt)
        {
            int revisionCounter = 0;

            if (filename.Contains("Rev"))
            {
                filename = filename.Replace("_" + filename.Split('_').Last().Split('.')[0].ToString(), "");
                filename = filename.Replace("_" + filename.Split('_').Last().Split('.')[0].ToString(), "");
            }

            foreach (var file in listAtt.ToList())
            {
                string data = string.Empty;
                // Names without "Rev" leave data empty and can match only through the exact
                // FileName comparison.
                if (file.FileName.Contains("Rev"))
                {
                    data = file.FileName.Replace("_" + file.FileName.Split('_').Last().Split('.')[0].ToString(), "");
                    data = data.Replace("_" + data.Split('_').Last().Split('.')[0].ToString(), "");
                }

                if (data.Equals(filename) || file.FileName.Equals(filename))
                {
                    revisionCounter++;
                }
            }
            return revisionCounter;
        }
    }
}
