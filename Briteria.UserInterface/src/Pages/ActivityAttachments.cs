/*
 * Shows the attachments of one category in a list, lets the user add new ones, and hands the
 * pending changes back to ActivityExecute. OnCreate rebuilds two lists from XML strings in the
 * starting Intent: stored attachments and attachments not yet saved. It then fills the adapter,
 * optionally with "add" action rows first. OnActivityResult handles what other activities return:
 * new files created elsewhere, edited copies of downloaded attachments saved as new revisions, and
 * photos, videos, audio or files picked or captured. Each of these is appended to
 * _unsavedAttachments and to the adapter. OnBack sends _unsavedAttachments and _deletedAttachments
 * back only when the adapter's DataSetChanged flag is set, so OnCreate must clear that flag after
 * its own initial fill.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Briteria.UserInterface;
using Android.Views;
using Android.Widget;
using Android.Content.Res;
using System.Net.NetworkInformation;
using Java.IO;
using Java.Lang;
using Briteria.UserInterface.Utils;
using Utils = Briteria.UserInterface.Utils.GuiHelper;
using Briteria.Storage.Repositories;
using File = Java.IO.File;
using System.Security.Cryptography;
using AppSettings = Briteria.Common.AppSettings;
using IO = Java.IO;
using Java.Util;
using Environment = System.Environment;
using SR = Briteria.Storage.Repositories;
using Xamarin.Essentials;
using Briteria.UIEntities.Entities.Enum;

namespace Briteria.UserInterface.Pages
{
	/// <summary>
	/// Registered as an activity with no title bar. It is always forced to portrait in OnCreate.
	/// </summary>
	[Activity(Label = "ActivityAttachments", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
	internal class ActivityAttachments : Pages.UActivity, Android.Views.GestureDetector.IOnGestureListener
	{
		ListView _listView;
		/// <summary>
		/// Stored attachments, deserialized from the "Attachments" extra in OnCreate. They are
		/// shown in the list but are never returned by OnBack.
		/// </summary>
		internal List<Storage.Entities.DB_Attachment> _attachments = new List<Storage.Entities.DB_Attachment>();
		/// <summary>
		/// Attachments added during this visit plus those received in the "UnsavedAttachments"
		/// extra. OnBack serializes every entry, so the caller always gets the full pending set,
		/// not only this visit's additions.
		/// </summary>
		internal List<Storage.Entities.DB_Attachment> _unsavedAttachments = new List<Storage.Entities.DB_Attachment>();
		/// <summary>
		/// Ids sent back as an int array by OnBack. The code in this class only reads this list.
		/// </summary>
		internal List<int> _deletedAttachments = new List<int>();
		/// <summary>
		/// Created in OnCreate. Until then it is null, and OnBack takes the canceled path.
		/// </summary>
		AttachmentsListAdapter _listAdapter;
		Java.IO.File f;
		/// <summary>
		/// Read once from the "ReadonlyMode" extra. When true, OnActivityResult ignores every
		/// result that would add or revise a file.
		/// </summary>
		bool _readonlyMode;

		public bool ReadonlyMode
		{
			get { return _readonlyMode; }
		}

		protected override int TopLayoutResourceId()
		{
			// Uses a blank header layout; the title is placed into it by the top menu built in
			// OnCreate.
			return Resource.Layout.TopHeader_blank;
		}

		/// <summary>
		/// Builds the result Intent for ActivityExecute and always finishes this activity.
		/// ReturnedPage and the incoming AttachmentsType (-1 if absent) are set on both paths. Only
		/// when the adapter reports a change is the result Ok and carries the lists; otherwise it
		/// is Canceled and carries PreviousPage instead.
		/// </summary>
		public override void OnBack(string previousPage = null)
		{
			var intent = new Intent(this, typeof(ActivityExecute));
			intent.PutExtra("ReturnedPage", "ActivityAttachments");
			intent.PutExtra("AttachmentsType", Intent.GetIntExtra("AttachmentsType", -1));
			// Guards against a null adapter. It also skips the Ok path when the list was only
			// filled by OnCreate, because OnCreate resets DataSetChanged to false.
			if (_listAdapter != null && _listAdapter.DataSetChanged)
			{
				var unsavedAttList = new List<string>();
				foreach (var att in _unsavedAttachments)
				{
					// Uses the same SerDes XML format that OnCreate reads back with
					// XmlStringToObject. A later reopen with this extra therefore restores the
					// same pending list.
					string fileStr = Storage.SerDes.ObjectToXmlString(att);
					unsavedAttList.Add(fileStr);
				}
				intent.PutStringArrayListExtra("UnsavedAttachments", unsavedAttList);

				// Sent even when empty, as a zero-length array.
				intent.PutExtra("DeletedAttachments", _deletedAttachments.ToArray());

				// The shared signature flag is cleared only on the Ok path; the canceled path
				// leaves it unchanged.
				Datastore.Globals.IfSignatureExist = false;
				intent.PutExtra("Transition", (int)GuiHelper.TransitionType.Slide_inverse);
				SetResult(Result.Ok, intent);
				Finish();
			}
			else
			{
				// An explicit argument wins. With none, as from OnKeyDown, the PreviousPage this
				// activity was started with is passed back unchanged; OnActivityResult passes
				// "MainMenu".
				intent.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
				intent.PutExtra("Transition", (int)GuiHelper.TransitionType.Slide_inverse);
				SetResult(Result.Canceled, intent);
				Finish();
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Runs on every return to the foreground, so broadcasts reach this activity and the
			// network indicator is current again.
			AppServices.Broadcast.UpdateReceiverContext(this);
			this.RefreshNetworkStatus();
		}

        /// <summary>
        /// Decodes the whole image, then rewrites it in place as JPEG at quality 30; pixel
        /// dimensions are not changed. The decode runs before the stream is opened, which matters
        /// because FileMode.Create truncates the file at the same path. Returns the path it was
        /// given.
        /// </summary>
        public string ResizeImage(string sourceFilePath)
        {
            using (var bitmap = Android.Graphics.BitmapFactory.DecodeFile(sourceFilePath))
            using (var outStream = new System.IO.FileStream(sourceFilePath, System.IO.FileMode.Create))
            {
                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 30, outStream);
            }
            return sourceFilePath;
        }

		/// <summary>
		/// Loads an XML config file and maps every appSettings/add element's key attribute to its
		/// value attribute. It returns the value for key "Compress", or null when that key is
		/// absent, because FirstOrDefault yields a default pair. Two add elements with the same key
		/// make ToDictionary throw. Example: &lt;add key="Compress" value="true"/&gt; gives "true".
		/// </summary>
		private string GetCompressValue(string path) =>

		XDocument.Load(path)
			.Root.Element("appSettings").Elements("add")
			.ToDictionary(a => (string)a.Attribute("key"), a => (string)a.Attribute("value"))
			.FirstOrDefault(x => x.Key == "Compress")
			.Value;

        protected override void OnCreate(Bundle bundle)
        {
            // Xamarin.Essentials must be initialized with this activity before any of its APIs are
            // used here.
            Xamarin.Essentials.Platform.Init(this, bundle);

            // Installs a VM policy built with no detections or penalties, replacing whatever
            // process-wide VM policy was set before.
            StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());

            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;

            // The application's CurrentActivity is set before the base setup runs.
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ActivityAttachments);
            // Requires the "ActivityAttachmentsPath" extra. GetStringArrayListExtra returns null
            // without it, and ToList would then throw.
            List<string> attachments = Intent.GetStringArrayListExtra("ActivityAttachmentsPath").ToList();
            Init(attachments);
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            this.RequestedOrientation = ScreenOrientation.Portrait;

            // Stores the caller's page name, or an empty string when the extra is missing.
            PreviousPage.MyPreviousPage = Intent.GetStringExtra("PreviousPage") != null ? Intent.GetStringExtra("PreviousPage") : string.Empty;

            // Top menu
            var _topMenu = new UserControls.UGen_ViewText(this.ApplicationContext);
            // A 1x1 header table whose single cell receives the category title chosen below.
            _topMenu.Init(FindViewById<LinearLayout>(Resource.Id.topHeaderLayout), true);
            _topMenu.SetSeparatorColor(Resource.Drawable.Separator);
            _topMenu.SetTableSize(1, 1);

            // Read before any result can arrive, so OnActivityResult always sees the final value.
            _readonlyMode = Intent.GetBooleanExtra("ReadonlyMode", false);

            // -1 when the extra is missing; the switch then uses the generic "files" title.
            int attType = Intent.GetIntExtra("AttachmentsType", -1);

            // Maps the category to a localized title. Any value not listed, including -1, shows
            // the generic files title.
            switch (attType)
            {
                case (int)ConstContent.Manuals:
                    _topMenu.SetElement(0, 0, AppResources.AttachmentGeneric_manuals);
                    break;

                case (int)ConstContent.Documents:
                    _topMenu.SetElement(0, 0, AppResources.AttachmentGeneric_documents);
                    break;

                case (int)ConstContent.Drawings:
                    _topMenu.SetElement(0, 0, AppResources.AttachmentGeneric_drawings);
                    break;

                case (int)ConstContent.Tools:
                    _topMenu.SetElement(0, 0, AppResources.AttachmentGeneric_tools);
                    break;

                case (int)ConstContent.Images:
                    _topMenu.SetElement(0, 0, AppResources.AttachmentGeneric_images);
                    break;

                case (int)ConstContent.Videos:
                    _topMenu.SetElement(0, 0, AppResources.AttachmentGeneric_videos);
                    break;

                case (int)ConstContent.Audios:
                    _topMenu.SetElement(0, 0, AppResources.AttachmentGeneric_audios);
                    break;

                default:
                    _topMenu.SetElement(0, 0, AppResources.AttachmentGeneric_files);
                    break;
            }

            if (Intent.HasExtra("Attachments"))
            {
                foreach (string attachmentstr in Intent.GetStringArrayListExtra("Attachments"))
                {
                    var enc = Storage.SerDes.XmlEncoding.None;
                    // The detected encoding is returned through enc and not used further.
                    Storage.Entities.DB_Attachment newatt = Storage.SerDes.XmlStringToObject<Storage.Entities.DB_Attachment>(attachmentstr, out enc);
                    _attachments.Add(newatt);
                }
            }

            // These are the strings OnBack produced on an earlier visit, so pending additions
            // survive leaving and reopening this page.
            if (Intent.HasExtra("UnsavedAttachments"))
            {
                foreach (string attachmentstr in Intent.GetStringArrayListExtra("UnsavedAttachments"))
                {
                    var enc = Storage.SerDes.XmlEncoding.None;
                    Storage.Entities.DB_Attachment newatt = Storage.SerDes.XmlStringToObject<Storage.Entities.DB_Attachment>(attachmentstr, out enc);
                    _unsavedAttachments.Add(newatt);
                }
            }

            _listView = FindViewById<ListView>(Resource.Id.listAttachments);

            _listAdapter = new AttachmentsListAdapter(this);
            // Must be set before the CanAddAttachment switch below, which chooses its action rows
            // from it.
            _listAdapter.AttachmentsType = attType;

            _listView.Adapter = _listAdapter;

            // Action rows have AttachmentId 0 and IsAction true, and their FileName holds a
            // localized label rather than a real file name. Images, videos and audios get two rows
            // at positions 0 and 1, capture first and gallery second. Every other type gets one
            // "add file" row at position 0.
            if (Intent.GetBooleanExtra("CanAddAttachment", false))
            {
                Storage.Entities.DB_Attachment newAtt = null, newAtt1 = null;

                switch (_listAdapter.AttachmentsType)
                {
                    case (int)ConstContent.Images:
                        newAtt = new Storage.Entities.DB_Attachment() { AttachmentId = 0, IsAction = true, FileName = AppResources.AttachmentOperation_add_photo };
                        _listAdapter.InsertAttachment(0, newAtt);

                        newAtt1 = new Storage.Entities.DB_Attachment() { AttachmentId = 0, IsAction = true, FileName = AppResources.AttachmentOperation_add_image_galery };
                        _listAdapter.InsertAttachment(1, newAtt1);
                        break;

                    case (int)ConstContent.Videos:
                        newAtt = new Storage.Entities.DB_Attachment() { AttachmentId = 0, IsAction = true, FileName = AppResources.AttachmentOperation_add_video };
                        _listAdapter.InsertAttachment(0, newAtt);

                        newAtt1 = new Storage.Entities.DB_Attachment() { AttachmentId = 0, IsAction = true, FileName = AppResources.AttachmentOperation_add_video_gallery };
                        _listAdapter.InsertAttachment(1, newAtt1);
                        break;

                    case (int)ConstContent.Audios:
                        newAtt = new Storage.Entities.DB_Attachment() { AttachmentId = 0, IsAction = true, FileName = AppResources.AttachmentOperation_add_audio };
                        _listAdapter.InsertAttachment(0, newAtt);

                        newAtt1 = new Storage.Entities.DB_Attachment() { AttachmentId = 0, IsAction = true, FileName = AppResources.AttachmentOperation_add_audio_gallery };
                        _listAdapter.InsertAttachment(1, newAtt1);
                        break;

                    default:
                        newAtt = new Storage.Entities.DB_Attachment() { AttachmentId = 0, IsAction = true, FileName = AppResources.AttachmentOperation_add_file };
                        _listAdapter.InsertAttachment(0, newAtt);
                        break;
                }

                // Buttons
                var _groupButtons = new UserControls.UGen_GroupButtons(this.ApplicationContext);
                // A two-column button group is initialized only when adding is allowed.
                _groupButtons.Init(FindViewById<LinearLayout>(Resource.Id.buttonsLayout), true);
                _groupButtons.SetNumberCols(2);
            }

            // Real entries are appended after any action rows: stored attachments first, then
            // unsaved ones.
            foreach (Storage.Entities.DB_Attachment att in _attachments)
            {
                _listAdapter.AddAttachment(att, false);
            }
            foreach (Storage.Entities.DB_Attachment att in _unsavedAttachments)
            {
                _listAdapter.AddAttachment(att, false);
            }
            // One notification after all additions instead of one per row.
            _listAdapter.NotifyDataSetChanged();
            // Resets the flag after the initial fill, so only later user changes make OnBack
            // return Ok with the lists.
            _listAdapter.DataSetChanged = false;
        }

        private bool IsImageFormat(string path)
        {
            var isImage = false;
            var options = new BitmapFactory.Options();
            // Reads only the header. BitmapFactory leaves OutWidth and OutHeight at -1 when the
            // file cannot be decoded as an image, which is the test below.
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(path, options);

            if ((options.OutWidth != -1) && (options.OutHeight != -1))
                isImage = true;

            return isImage;
        }

        /// <summary>
        /// Runs in two stages, each in its own try block, so a failure in the first still lets the
        /// second run. The first stage handles request 70 and downloaded-attachment requests offset
        /// by 10000. The second stage switches on request codes 0 to 7 for add actions. Finally a
        /// returned Transition extra is applied whatever the result code. Being async void, it
        /// continues after the await in case 1 while the activity keeps running.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Re-enables list taps when control comes back from the launched activity.
            _listAdapter.IgnoreClick = false;

            try
            {
                // Nothing is added when the result is not Ok, when no data came back, or in
                // read-only mode.
                if (resultCode == Result.Ok && data != null && !_readonlyMode)
                {
                    #region Gestisco l'avvenuta creazione di un avvenuta creazione di un nuovo file nell'ActivityDrawFile
                    if (requestCode == 70)
                    {//70 è il requestCode con cui viene chiamata l'ActivityNewFile
                        if (data.GetBooleanExtra("new_attachment", false))
                        {

                            // Looks up the record the other activity stored and appends it after
                            // all current rows, using Count as the index.
                            int _newIdentity = data.GetIntExtra("new_attachment_id", 0);
                            var db = new AttachmentDbRepo(Common.App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId));
                            Storage.Entities.DB_Attachment _newAttachment = db.FindById(_newIdentity);
                            _listAdapter.InsertAttachment(_listAdapter.Count, _newAttachment);
                            _listAdapter.NotifyDataSetChanged();
                            var _message = string.Format(AppResources.NavigationFolder_created_new_file.ReplaceSpecialCharacters(), _newAttachment.FileName);
                            Toast.MakeText(this, _message, ToastLength.Long).Show();
                        }
                    }
                    #endregion
                    else
                    {
                        AttachmentDbRepo _attachmentRepo = new AttachmentDbRepo(Common.App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId));
                        // The bare code 10000 carries no id, so the id is taken from
                        // Datastore.Globals.attIdForResult instead. Example: 10042 gives id 42;
                        // 10000 with attIdForResult 7 becomes 10007 and gives id 7. The rewritten
                        // requestCode is also what the switch below sees, so that switch falls to
                        // its default.
                        if (requestCode == 10000)
                        {
                            requestCode = Datastore.Globals.attIdForResult + 10000;
                        }
                        Storage.Entities.DB_Attachment attachmentDownloaded = _attachmentRepo.FindById(requestCode - 10000);
                        // Only records that exist and have a positive id are considered for a new
                        // revision.
                        if ((attachmentDownloaded != null) && (attachmentDownloaded.AttachmentId > 0))
                        {
                            string fileName = attachmentDownloaded.FileName;
                            var fileLength = attachmentDownloaded.FileSize;
                            // Temp/Decr holds the decrypted working copies, and Temp1 is the base
                            // for saved revisions; both are created when missing.
                            string path = Android.App.Application.Context.GetExternalFilesDir("data").AbsolutePath;
                            string decryptedDownloadPath = System.IO.Path.Combine(path, "Temp/Decr");
                            if (!System.IO.Directory.Exists(decryptedDownloadPath))
                            {
                                System.IO.Directory.CreateDirectory(decryptedDownloadPath);
                            }
                            string savingPathBase = System.IO.Path.Combine(path, "Temp1");
                            if (!System.IO.Directory.Exists(savingPathBase))
                            {
                                System.IO.Directory.CreateDirectory(savingPathBase);
                            }

                            // Scans every file under Temp/Decr, subfolders included.
                            var decryptedFiles = System.IO.Directory.GetFiles(decryptedDownloadPath, "*.*", System.IO.SearchOption.AllDirectories);
                            foreach (string file in decryptedFiles)
                            {
                                string fileDest = string.Empty;
                                string editFilePath = string.Empty;
                                {
                                    // The working copy of an attachment is expected to be named
                                    // "1_" plus its file name. For example, "report.pdf" is
                                    // expected as "1_report.pdf".
                                    fileDest = "1_" + attachmentDownloaded.FileName;
                                }
                                string trimpath = file.TrimEnd('/');
                                // Keeps everything up to and including the last '/' of the scanned
                                // path and appends fileDest. Example: ".../Decr/sub/1_report.pdf"
                                // gives ".../Decr/sub/1_report.pdf", the same file when the names
                                // match.
                                editFilePath = System.IO.Path.Combine(trimpath.Remove(trimpath.LastIndexOf('/') + 1), fileDest);
                                if (System.IO.Path.GetFileName(file).Equals(fileDest))
                                {
                                    long newFileLength = new System.IO.FileInfo(editFilePath).Length;
                                    DateTime lastWriteTime = System.IO.File.GetLastWriteTime(editFilePath);
                                    DateTime LastWriteTimeDownloaded = Datastore.Globals.GetLastWriteTime;
                                    string extension = attachmentDownloaded.FileName.Split('.').Last();
                                    // A working copy no newer than the time held in
                                    // Datastore.Globals.GetLastWriteTime is treated as unedited
                                    // and skipped.
                                    if (lastWriteTime > LastWriteTimeDownloaded)
                                    {
                                        // Each request gets its own folder named after the request
                                        // code, such as Temp1/10042.
                                        string savingPath = System.IO.Path.Combine(savingPathBase, requestCode.ToString());
                                        if (!System.IO.Directory.Exists(savingPath))
                                        {
                                            System.IO.Directory.CreateDirectory(savingPath);
                                        }
                                        int maxRevision = Datastore.Globals.GetMaxRevision;
                                        string editedFileAttName = string.Empty;
                                        string savingFilePath = string.Empty;
                                        {
                                            // A name whose last '_' part starts with "Rev" is
                                            // renumbered in place, and its second-to-last part
                                            // becomes today's yyyyMMdd. Example with maxRevision
                                            // 3: "Pump_X_Rev2.pdf" first becomes
                                            // "Pump_X_Rev3.pdf", then X is replaced by today's
                                            // date.
                                            if (attachmentDownloaded.FileName.Split('_').Last().StartsWith("Rev"))
                                            {
                                                editedFileAttName = attachmentDownloaded.FileName.Replace(attachmentDownloaded.FileName.Split('_').Last().Split('.')[0], "Rev" + maxRevision.ToString());
                                                var arrayy = editedFileAttName.Split('_');
                                                editedFileAttName = editedFileAttName.Replace(editedFileAttName.Split('_')[arrayy.Length - 2], DateTime.Now.ToString("yyyyMMdd"));
                                                savingFilePath = System.IO.Path.Combine(savingPath, editedFileAttName);
                                            }
                                            else
                                            {
                                                // Other names have ".ext" removed and get
                                                // "_<yyyyMMdd>_Rev<n>.<ext>" appended. Example with
                                                // maxRevision 1: "report.pdf" becomes
                                                // "report_<today>_Rev1.pdf".
                                                attachmentDownloaded.FileName = attachmentDownloaded.FileName.Replace("." + extension, "");
                                                editedFileAttName = attachmentDownloaded.FileName + "_" + DateTime.Now.ToString("yyyyMMdd") + "_Rev" + maxRevision.ToString() + "." + extension;
                                                savingFilePath = System.IO.Path.Combine(savingPath, editedFileAttName);
                                            }

                                        }
                                        // Overwrites any earlier copy saved under the same
                                        // revision name.
                                        System.IO.File.Copy(file, savingFilePath, true);

                                        //inserting new document
                                        List<Storage.Entities.DB_Attachment> newAttachment = new List<Storage.Entities.DB_Attachment>();
                                        // Turns the fetched record into a new one to insert. The
                                        // id is reset to 0, it is flagged for upload, and its step
                                        // and field links are cleared. Its size is the edited
                                        // file's length read earlier.
                                        attachmentDownloaded.AttachmentId = 0;
                                        attachmentDownloaded.FileName = editedFileAttName;
                                        attachmentDownloaded.FullFilePath = savingFilePath;
                                        attachmentDownloaded.ToUpload = true;
                                        attachmentDownloaded.UserId = AppSettings.CurrentUser.UserId;
                                        attachmentDownloaded.TempFilePath = null;
                                        attachmentDownloaded.ThumbFilePath = null;
                                        attachmentDownloaded.FileSize = newFileLength;
                                        attachmentDownloaded.FileRemoteAvailable = false;
                                        attachmentDownloaded.StepId = null;
                                        attachmentDownloaded.FileDataId = 0;
                                        attachmentDownloaded.StepName = string.Empty;
                                        attachmentDownloaded.FieldName = string.Empty;
                                        attachmentDownloaded.StepIndex = 0;

                                        newAttachment.Add(attachmentDownloaded);
                                        // The same instance goes into the database, the unsaved
                                        // list and the adapter, so OnBack returns it too.
                                        _unsavedAttachments.Add(attachmentDownloaded);
                                        _attachmentRepo.InsertAttachmentsFromApp(newAttachment, null);
                                        _listAdapter.InsertAttachment(_listAdapter.Count, attachmentDownloaded);
                                        _listAdapter.NotifyDataSetChanged();
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Shows the error as a toast and continues to the second stage.
                string message = ex.Message;
                Toast.MakeText(this, string.Format(AppResources.Msg_Generic_warning_message_exception, message), ToastLength.Long).Show();
            }
            string filepath = string.Empty;
            if (resultCode == Result.Ok && !_readonlyMode)
            {
                try
                {
                    switch (requestCode)
                    {
                        // A signature image stored under Pictures/Opera with the global
                        // SignatureName. It is added to the unsaved list only, not to the adapter.
                        case 0:
                            filepath = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath, "Opera", Datastore.Globals.SignatureName);
                            var attachmentAdded = new Storage.Entities.DB_Attachment() { AttachmentId = 0, FileLocalAvailable = true, ToUpload = true, FileName = Datastore.Globals.SignatureName, FullFilePath = filepath };
                            _unsavedAttachments.Add(attachmentAdded);
                            break;

                        // A camera photo written to the adapter's LastTargetFile. It is compressed
                        // only when the current park's configuration enables it.
                        case 1:
                            filepath = _listAdapter.LastTargetFile;

                            if (filepath != null && AppSettings.CurrentPark.Configuration.Compress)
                            {
                                _ = ResizeImage(filepath);
                            }
                            if (filepath == null)
                            {
                                Toast.MakeText(this, AppResources.Msg_Attachment_camera_error, ToastLength.Long).Show();
                                // Returning here also skips the Transition handling at the end of
                                // this method.
                                return;
                            }
                            var attachmentAdded3 = new Storage.Entities.DB_Attachment() { AttachmentId = 0, FileLocalAvailable = true, ToUpload = true, FileName = System.IO.Path.GetFileName(filepath), FullFilePath = filepath };
                            var db = Common.App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId);
                            // Fetches the current user so the name can be stamped onto the photo.
                            var user = await GetInfo(db);
                            var GPSManager = new GpsLocationManager(this);
                            // Passes date, user name and last known coordinates (empty text when
                            // unknown) to WriteTextOnImage. It also passes the photo path, the
                            // Pictures/Opera folder and the current park index.
                            Datastore.Globals.WriteTextOnImage(
                                string.Format(AppResources.TextGeneric_write_on_image_date, DateTime.Now),
                                string.Format(AppResources.TextGeneric_write_on_image_user, user.FirstName, user.LastName),
                                string.Format(AppResources.TextGeneric_write_on_image_latitude, GPSManager?.LastKnownLatitudeStr ?? string.Empty),
                                string.Format(AppResources.TextGeneric_write_on_image_longitude, GPSManager?.LastKnownLongitudeStr ?? string.Empty),
                                filepath, this, System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath, "Opera"),
                                AppSettings.CurrentPark.ParkIndex);
                            GPSManager.Dispose();
                            _unsavedAttachments.Add(attachmentAdded3);
                            _listAdapter.AddAttachment(attachmentAdded3);
                            _listAdapter.NotifyDataSetChanged();
                            break;

                        // A recorded video at LastTargetFile is added without compression or
                        // stamping.
                        case 3:
                            filepath = _listAdapter.LastTargetFile;
                            var attachmentAdded4 = new Storage.Entities.DB_Attachment() { AttachmentId = 0, FileLocalAvailable = true, ToUpload = true, FileName = System.IO.Path.GetFileName(filepath), FullFilePath = filepath };
                            _unsavedAttachments.Add(attachmentAdded4);
                            _listAdapter.AddAttachment(attachmentAdded4);
                            _listAdapter.NotifyDataSetChanged();
                            break;

                        case 5:
                            // The recorder activity reports the saved file's path in this extra.
                            filepath = data.GetStringExtra("AudioRecorder_RecordedFilePath");
                            var attachmentAdded6 = new Storage.Entities.DB_Attachment() { AttachmentId = 0, FileLocalAvailable = true, ToUpload = true, FileName = System.IO.Path.GetFileName(filepath), FullFilePath = filepath };
                            _unsavedAttachments.Add(attachmentAdded6);
                            _listAdapter.AddAttachment(attachmentAdded6);
                            _listAdapter.NotifyDataSetChanged();
                            break;

                        // Gallery picks. A content: URI is resolved to a file path through
                        // MediaStore; any other URI uses its path directly.
                        case 2:
                        case 4:
                        case 6:
                            if (data.Data.ToString().StartsWith("content:"))
                            {
                                filepath = ConvertMediaUriToPath(data.Data);
                            }
                            else
                            {
                                filepath = data.Data.Path;
                            }
                            var attachmentAdded2 = new Storage.Entities.DB_Attachment() { AttachmentId = 0, FileLocalAvailable = true, ToUpload = true, FileName = System.IO.Path.GetFileName(filepath), FullFilePath = filepath };
                            _unsavedAttachments.Add(attachmentAdded2);
                            _listAdapter.AddAttachment(attachmentAdded2);
                            _listAdapter.NotifyDataSetChanged();
                            break;

                        case 7:
                            // The file picker returns the path and the display name in separate
                            // extras; the name is used as given.
                            filepath = data.GetStringExtra("FilePicker_Position");
                            var attachmentAdded7 = new Storage.Entities.DB_Attachment() { AttachmentId = 0, FileLocalAvailable = true, ToUpload = true, FileName = data.GetStringExtra("FilePicker_FileName"), FullFilePath = filepath };
                            _unsavedAttachments.Add(attachmentAdded7);
                            _listAdapter.AddAttachment(attachmentAdded7);
                            _listAdapter.NotifyDataSetChanged();
                            break;

                        default:
                            break;
                    }
                }
                catch (System.Exception ex)
                {
                    string message = ex.Message;
                    Toast.MakeText(this, string.Format(AppResources.Msg_Generic_warning_message_exception, message), ToastLength.Long).Show();
                }
            }

            // Applies a transition sent by the returning activity, whatever the result code. When
            // that activity came back with PreviousPage "MainMenu", this page also closes and
            // forwards "MainMenu".
            if (data != null && data.HasExtra("Transition"))
            {
                GuiHelper.ExecuteTransition(this, data);
                if (string.Equals(data.GetStringExtra("PreviousPage"), "MainMenu", StringComparison.OrdinalIgnoreCase))
                    this.OnBack("MainMenu");
            }
        }

        /// <summary>
        /// Gets the file system path of a media content URI.
        /// </summary>
        private string ConvertMediaUriToPath(Android.Net.Uri uri)
        {
            try
            {
                string[] proj = { Android.Provider.MediaStore.MediaColumns.Data };
                ICursor cursor = this.ContentResolver.Query(uri, proj, null, null, null);
                int column_index = cursor.GetColumnIndex(Android.Provider.MediaStore.MediaColumns.Data);
                if (column_index == -1)
                {
                    return null;
                }
                cursor.MoveToFirst();
                return cursor.GetString(column_index);
            }
            catch (System.Exception ex)
            {
                Logger.Logger.Default.Log(ex);
                return null;
            }
        }

		/// <summary>
		/// The Back key closes this page through OnBack, and the event is still passed to the base
		/// handler afterwards.
		/// </summary>
		public override bool OnKeyDown(Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
        {
            if (keyCode == Android.Views.Keycode.Back)
            {
                OnBack();
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Reports every touch on the activity as handled.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return true;
        }

        /// <summary>
        /// This and the other gesture-listener methods consume their gesture without doing
        /// anything.
        /// </summary>
        public bool OnDown(MotionEvent e)
        {
            return true;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            return true;
        }

        public void OnLongPress(MotionEvent e)
        {
        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return true;
        }

        public void OnShowPress(MotionEvent e)
        {
        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            return true;
        }

		/// <summary>
		/// Reads the current user's record through an async repository on the given connection.
		/// </summary>
		async Task<rides.protocol.User> GetInfo(SQLite.SQLiteAsyncConnection dbSync)
        {
            var rep = new SR.UserDbRepoAsync(dbSync);
            var user = await rep.GetUser(AppSettings.CurrentUser.UserId);
            return user;
        }

        /// <summary>
        /// Reacts only to changes of IsBusy. While busy, it shows a wait dialog. When idle, it
        /// hides the dialog and, if an error message is set, logs it and shows it as a toast.
        /// </summary>
        public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(UILockManager.IsBusy))
            {
                if (UILockManager.IsBusy)
                {
                    UserControls.PresentationManager.ShowWaitDialog(this, Briteria.UserInterface.AppResources.Msg_Generic_busy, Briteria.UserInterface.AppResources.Msg_Generic_please_wait, false);
                }
                else
                {
                    UserControls.PresentationManager.HideWaitDialog();

                    var em = UILockManager.ErrorMessage;
                    if (!string.IsNullOrEmpty(em))
                    {
                        try
                        {
                            // A failure while logging is swallowed so the toast below is still
                            // shown.
                            Logger.Logger.Default.Log(
                                $"Activity Attachments - UILocker Error Message {em}",
                                new global::System.Exception(em)
                            );
                        }
                        catch (global::System.Exception)
                        {
                        }
                        Toast.MakeText(this, em, ToastLength.Long).Show();
                    }
                }
            }
        }
    }

}
