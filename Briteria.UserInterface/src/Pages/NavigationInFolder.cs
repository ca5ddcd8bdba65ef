/*
 * An Android activity that lists the entries of one folder level, either categories, an asset node
 * or a content item, together with their attachments, in a ListView. The launching Intent decides
 * what is shown. OnCreate builds two header rows and then runs RefreshData through UILockManager.
 * RefreshData picks one of the DirectoryListAdapter factories, loading data either from the
 * per-user database or from XML strings carried in the Intent. OnActivityResult appends newly
 * uploaded attachments and unwinds to the main menu when a child activity asks for it. A wait
 * dialog follows UILockManager's busy state.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Briteria.BusinessLogic;
using Briteria.Common;
using Briteria.DataBuffer;
using Briteria.Logger;
using Briteria.Storage;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using rides.protocol;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Exception = System.Exception;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Documents", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    internal class NavigationInFolder : UActivity
    {
        /// <summary>
        /// Intent extra keys that callers use to configure this activity. The PathIntentName list
        /// is required, because OnCreate calls ToList on it with no null check.
        /// </summary>
        public const string PathIntentName = "NavigationInFolder_Path";
        public const string PositionIntentName = "NavigationInFolder_Position";
        public const string LabelIntentName = "NavigationInFolder_Label";
        public const string FolderTypeIntentName = "NavigationInFolder_FolderType";
        public const string NodeIdIntentName = "NavigationInFolder_NodeId";
        public const string ContentIdIntentName = "NavigationInFolder_ContentId";
        public const string ContentAttachmentsIntentName = "NavigationInFolder_ContentAttachments";
        public const string UnsavedContentAttachmentsIntentName = "NavigationInFolder_UnsavedContentAttachments";
        /// <summary>
        /// Key of a boolean extra that is read into _readonlyMode and defaults to false when
        /// absent.
        /// </summary>
        public const string ReadonlyMode = "NavigationInFolder_ReadonlyMode";

        private UGen_ViewText _positionView;
        private UGen_ViewText _currentFolderView;

        private ListView _directoryListView;
        private DirectoryListAdapter _listAdapter;
        public string tempPath, fullFileUri; // the file DirectoryListAdapter decrypted last
        private bool _readonlyMode;

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.top_layout;
        }

        /// <summary>
        /// Always ends the activity with a Canceled result carrying Transition 2. An explicit
        /// previousPage overrides the PreviousPage received in the Intent, so OnBack("MainMenu")
        /// passes that value up to the parent activity.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            var intent = new Intent();
            intent.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
            intent.PutExtra("Transition", 2);
            SetResult(Android.App.Result.Canceled, intent);
            Finish();
        }

        /// <summary>
        /// Runs on every return to the foreground. The null check covers a resume before
        /// RefreshData has assigned the list view.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // Points broadcast handling at this activity instance.
            AppServices.Broadcast.UpdateReceiverContext(this);

            RefreshNetworkStatus();

            if (_directoryListView != null)
            {
                if (_directoryListView.Adapter is DirectoryListAdapter adapter)
                {
                    adapter.UpdateIcons();
                }
            }
        }

        /// <summary>
        /// This is async void, so exceptions must be caught here or they escape to the application.
        /// The order matters: SetContentView must run before any FindViewById, and both header
        /// views must exist before RefreshData, because the Root branch hides them.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.NavigationInFolderView);
            _readonlyMode = Intent.GetBooleanExtra(ReadonlyMode, false);

            Init(Intent.GetStringArrayListExtra(PathIntentName).ToList());

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = ScreenOrientation.Portrait;

            // Two single-cell rows are appended to LayoutControlArea: the position text with a
            // white separator, then the folder label in bold with a blue separator.
            _positionView = new UGen_ViewText(ApplicationContext);
            _positionView.Init(FindViewById<LinearLayout>(Resource.Id.LayoutControlArea), true);
            _positionView.SetSeparatorColor(Resource.Color.colorWhite);
            _positionView.SetTableSize(1, 1);
            _positionView.SetElement(0, 0, Intent.GetStringExtra(PositionIntentName));
            _currentFolderView = new UGen_ViewText(ApplicationContext);
            _currentFolderView.Init(FindViewById<LinearLayout>(Resource.Id.LayoutControlArea), true);
            _currentFolderView.SetSeparatorColor(Resource.Color.colorBlue);
            _currentFolderView.SetTableSize(1, 1);
            _currentFolderView.SetTextBold(0, 0, true, true);
            _currentFolderView.SetTextStyleTitle(0, 0, Resource.Style.viewPanel_textTitleTemplate);
            _currentFolderView.SetTextStyleTitle(0, 0, Resource.Style.viewPanel_textTemplateNormal);
            _currentFolderView.SetTitleHeight(0, 0, 40);
            _currentFolderView.SetElement(0, 0, Intent.GetStringExtra(LabelIntentName));

            // RefreshData catches its own exceptions inside its try block. These handlers
            // therefore see only failures raised outside that block, such as those raised by
            // UILockManager.Execute. Either way a toast is shown and setup stops.
            try
            {
                await UILockManager.Execute(RefreshData());
            }
            catch (SQLiteException exc)
            {
                Toast.MakeText(this, AppResources.Msg_ActivitiesPending_sync_activities_pending, ToastLength.Short).Show();
                Logger.Logger.Default.Log("Exception during first refresh data. Sqlite Exception.", exc);
                return;
            }
            catch (Exception exc)
            {
                Toast.MakeText(this, AppResources.Msg_ActivitiesPending_sync_activities_pending, ToastLength.Short).Show();
                Logger.Logger.Default.Log("Exception during first refresh data. Other exception", exc);
                return;
            }
        }

        private async Task RefreshData()
        {
            _directoryListView = FindViewById<ListView>(Resource.Id.listViewFile);

            try
            {
                // A missing folder type extra defaults to Root.
                var fileType = (DirectoryListAdapter.FolderType)Intent.GetIntExtra(FolderTypeIntentName, (int)DirectoryListAdapter.FolderType.Root);
                if (fileType == DirectoryListAdapter.FolderType.Root)
                {
                    // At Root level the position and label rows are hidden, and the category tree
                    // is fetched with a null id.
                    _positionView.Hide();
                    _currentFolderView.Hide();

                    var dbConnection = App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId);
                    var utilDbRepo = new UtilDbRepoAsync(dbConnection);
                    var parentCategory = await utilDbRepo.GetCategoryTreeById(default(int?));
                    _listAdapter = DirectoryListAdapter.CreateRootAdapter(this, parentCategory);
                    _directoryListView.Adapter = _listAdapter;
                }
                else if (fileType == DirectoryListAdapter.FolderType.Content)
                {
                    // A missing content id extra defaults to 0.
                    var contactComponentId = Intent.GetIntExtra(ContentIdIntentName, 0);

                    var contentAttachments = new List<DB_Attachment>();
                    // Attachments arrive as XML strings, either as an ArrayList extra or, as a
                    // fallback, as a string array. If neither is present, contentXml stays null
                    // and the foreach below throws, which ends in the catch block at the bottom.
                    var contentXml = Intent.GetStringArrayListExtra(ContentAttachmentsIntentName);
                    if (contentXml == null)
                        //in some cases can't pass list 
                        contentXml = Intent.GetStringArrayExtra(ContentAttachmentsIntentName)?.ToList();
                    foreach (var xml in contentXml)
                    {
                        DB_Attachment attachment;
                        // Strings that fail to deserialize are skipped without notice.
                        if (SerDes.TryXmlStringToObject(xml, out attachment))
                            contentAttachments.Add(attachment);
                    }

                    var unSavedContentAttachments = new List<DB_Attachment>();

                    // Union with the empty list still uses the default equality comparer for
                    // DB_Attachment. Attachments that compare equal therefore appear only once in
                    // the adapter.
                    _listAdapter = DirectoryListAdapter.CreateContentAdapter(this, contactComponentId, contentAttachments.Union(unSavedContentAttachments).ToList());
                    _directoryListView.Adapter = _listAdapter;
                }
                else
                {
                    // Category and asset nodes read from the current user's database. Both
                    // repositories share one connection, and a missing node id defaults to 0.
                    var dbConnection = App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId);

                    var nodeId = Intent.GetIntExtra(NodeIdIntentName, 0);

                    var attDbRepo = new AttachmentDbRepoAsync(dbConnection);
                    var utilDbRepo = new UtilDbRepoAsync(dbConnection);

                    // Any folder type that is not Root, Content or Category falls through to the
                    // asset tree and ride attachments.
                    if (fileType == DirectoryListAdapter.FolderType.Category)
                    {
                        var parentCategory = await utilDbRepo.GetCategoryTreeById(nodeId);
                        var categoryAttachments = await attDbRepo.GetCategoryAttachmentsQuery(nodeId, true);
                        _listAdapter = DirectoryListAdapter.CreateCategoryAdapter(this, parentCategory, categoryAttachments);
                        _directoryListView.Adapter = _listAdapter;
                    }
                    else
                    {
                        var parentCategory = await utilDbRepo.GetAssetTreeById(nodeId);
                        var rideAttachments = await attDbRepo.GetRideAttachmentsQuery(nodeId, true);

                        _listAdapter = DirectoryListAdapter.CreateRideAdapter(this, parentCategory, rideAttachments);
                        _directoryListView.Adapter = _listAdapter;
                    }
                }
            }
            catch (Exception exc)
            {
                // On failure only the raw exception message is shown, and the list keeps whatever
                // adapter it had before.
                Toast.MakeText(this, exc.Message, ToastLength.Short).Show();
                Logger.Logger.Default.Log(exc);
            }
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Android.App.Result.Ok && data != null)
            {
                // Request code 70 with "new_attachment" set adds the new file to the list. The id
                // defaults to 0 when absent.
                if (requestCode == 70)
                {
                    //aggiungo al folder view il nuovo file caricato
                    if (data.GetBooleanExtra("new_attachment", false))
                    {
                        int newAttId = data.GetIntExtra("new_attachment_id", 0);
                        // Loads the attachment synchronously on a new connection. It is then
                        // appended at index Count, the end of the list, and NotifyDataSetChanged
                        // redraws the ListView.
                        var attach = new AttachmentDbRepo(App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId)).FindById(newAttId);
                        _listAdapter.InsertAttachment(_listAdapter.Count, attach, false);
                        _listAdapter.NotifyDataSetChanged();

                        var messageToShow = string.Format(AppResources.NavigationFolder_created_new_file.ReplaceSpecialCharacters(), attach.FileName);
                        Toast.MakeText(this, messageToShow, ToastLength.Long).Show();
                    }
                }
            }

            // This runs for any result that carries data, including the Canceled result of a
            // child's OnBack. When the child reports "MainMenu", this activity finishes with the
            // same value, so a stack of these folders unwinds one level per result.
            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);
                if (string.Equals(data.GetStringExtra("PreviousPage"), "MainMenu", StringComparison.OrdinalIgnoreCase))
                {
                    OnBack("MainMenu");
                }
            }
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // OnBack finishes the activity with its result, and the base key handling still runs
            // afterwards.
            if (keyCode == Keycode.Back)
            {
                OnBack();
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
            // Reacts only to changes of the IsBusy property.
            if (args.PropertyName == DataBuffer.Common.GetPropertyName(() => UILockManager.IsBusy))
            {
                if (UILockManager.IsBusy)
                {
                    // A folder type value of 3 selects the decrypting wait text. Here a missing
                    // extra reads as 0 rather than Root.
                    var folderType = Intent.GetIntExtra(FolderTypeIntentName, 0);
                    if (folderType == 3)
                    {
                        PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.Msg_Generic_please_wait_while_decrypting);
                    }
                    else
                    {
                        PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.Msg_Generic_please_wait);
                    }
                }
                else
                {
                    PresentationManager.HideWaitDialog();
                }

                // The error message is checked on every IsBusy change, both when work starts and
                // when it ends. A non-empty message is toasted each time.
                var errorMessage = UILockManager.ErrorMessage;
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    Toast.MakeText(this, errorMessage, ToastLength.Long).Show();
                }
            }
        }
    }
}
