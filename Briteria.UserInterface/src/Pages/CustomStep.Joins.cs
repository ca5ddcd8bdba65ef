// The names the form piece of CustomStep (its OnCreate) and the references piece call under another product's framework,
// each pointed at this code base's own equivalent (SaveForm, CallOperaAction, GoToStep, UAlertDialog's AlertDialog,
// the session in AppSettings, the 008 repositories); what has none is declared here with only the members called.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Briteria.Common;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UserInterface.Datastore;
using Newtonsoft.Json;
using rides.step.def;

namespace Briteria.UserInterface.Pages
{
    public partial class CustomStep
    {
        private int ActivityID => Intent.GetIntExtra("ActivityId", -1);
        private string AdditionalInfo => Intent.GetStringExtra("AdditionalInfo");
        private string jarray;
        private readonly List<LinkedControlsDatastore> LinkedControlReferences = new List<LinkedControlsDatastore>();

        // a choice of a pool list: its label turns "compiled" while one item is checked
        private void atleastonechecked(ListView li, TextView label, FieldDef fieldDef, int widthscreen)
        {
            listModifiedControls[li.Id] = true;
            if (li.CheckedItemCount > 0)
                label.SetTextColor(_colorCompiled);
            else
                ApplyTextColor(fieldDef, label);
        }

        private void CloseKeyboardIfOpen()
        {
            if (CurrentFocus != null)
                ((InputMethodManager)GetSystemService(InputMethodService)).HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);
        }

        // read-only step: nothing to save, the caller gets the step back unchanged
        private Task SaveTableFre()
        {
            SetResult(Result.Canceled);
            return Task.CompletedTask;
        }

        private View GetChildFromList(ref View[] views) => views.FirstOrDefault(v => v != null);

        // a linked step of a hyperlink field: saved first when asked, then opened (GoToStep)
        private async void OpenReferenceEditor(LinkedStepReference reference, bool saveBeforeAdd)
        {
            if (reference == null || reference.IsEmpty)
                return;
            if (saveBeforeAdd)
                await SaveLogic();
            GoToStep(_scheduledActivityId, null, reference);
        }

        // the photo of an image field: the device's camera answers this page (PICTURE_FROM_CAMERA, OnActivityResult)
        private void TakeFieldPhoto(string fieldName)
        {
            _fieldName = fieldName;
            _imageViewId = listId.First(p => p.Value.Item1 == fieldName && p.Value.Item2 == TypeDef.Image).Key;
            _currentCameraPhoto = new ModifiedImageByCustomStep
            {
                CreationDate = DateTime.Now,
                FileBasePath = App.Global.TempDataPath,
                FileName = $"OperaPhoto_{DateTime.Now:yyyyMMdd_HHmmss}.jpg"
            };
            var camera = new Intent(Android.Provider.MediaStore.ActionImageCapture);
            camera.PutExtra(Android.Provider.MediaStore.ExtraOutput, Utils.FileManager.GetUriForFile(this, new Java.IO.File(_currentCameraPhoto.FilePath)));
            StartActivityForResult(camera, PICTURE_FROM_CAMERA);
        }

        // MediaProvider, the other product's photo screen, stands for the camera of the custom step that opens it
        [Activity(Label = "Media Provider", Theme = "@style/Theme.NoTitle")]
        public class MediaProvider : Activity
        {
            protected override void OnCreate(Android.OS.Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                var page = ((UnhandledExceptionApplication)Application).CurrentActivity as CustomStep;
                Finish();
                page?.TakeFieldPhoto(Intent.GetStringExtra("FieldName"));
            }
        }

        // the references piece (Pages/CustomStep.References.cs) builds its fields into the form, from the page's inflater
        private LinearLayout dynamicContent => FindViewById<LinearLayout>(Resource.Id.lv_steps);
        private LayoutInflater _layoutInflater => LayoutInflater;
        private ActivityDbRepoAsync linkedToRepo => new ActivityDbRepoAsync(App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId));

        // a query-link (TableReference) or category (Parent) field: the Briteria piece builds it (AddLinkedToReference),
        // registered and filled from its stored value as the form's other fields; its picker answers in OnActivityResult
        private async Task AddLinkedToField(FieldDef fieldDef, int id, ActivityDataDbRepoAsync dbDataRepo, List<DB_ActivityData> activityDataList)
        {
            _imageViewId = id;
            listId.Add(id, Tuple.Create(fieldDef.Name, fieldDef.Type));
            listModifiedControls.Add(id, false);
            RequiredDic.Add(id, fieldDef.Required);
            AddLinkedToReference(fieldDef, fieldDef.Name, !fieldDef.AtDesignTime);
            var row = (await dbDataRepo.UpdateActivityDataControlId(id, _scheduledActivityId, activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).ToList())).FirstOrDefault();
            var field = FindViewById(id);
            var modified = _isModified;
            field.Tag = new FieldDbEntity(row);
            field.FindViewById<EditText>(Resource.Id.CustomStep_editText1).Text = row?.ValueString;
            listModifiedControls[id] = false;
            _isModified = modified;
        }

        // a file field's button: the device's file picker (as the activity's attachments add a file), its file taken
        // as the file selector's answer (FILE_FROM_SELECTOR: a pending attachment of the field, saved with the step)
        private async void PickFieldFile(string fieldName, EditText editView)
        {
            var file = await Xamarin.Essentials.FilePicker.PickAsync();
            if (file == null)
                return;
            _fieldName = fieldName;
            _fileViewId = editView.Id;
            OnActivityResult(FILE_FROM_SELECTOR, Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(file.FullPath))));
        }

        // the other product's pop-up of operations: a popup menu of the operations, the one tapped handed back
        private static class ListItemPopup
        {
            public static void ShowListItemPopup(Activity activity, string title, List<OperationEnum> operations, Action<OperationItem> selected, View anchor)
            {
                var menu = new PopupMenu(activity, anchor ?? activity.CurrentFocus);
                for (int i = 0; i < operations.Count; i++)
                    menu.Menu.Add(0, i, i, Text(operations[i]));
                menu.MenuItemClick += (s, e) => selected(new OperationItem { OperationType = operations[e.Item.ItemId], Description = e.Item.TitleFormatted.ToString() });
                menu.Show();
            }

            static string Text(OperationEnum operation) => operation == OperationEnum.DbReferenceAdd ? AppResources.CustomOperation_dbref_add
                : operation == OperationEnum.DbReferenceRemove ? AppResources.CustomOperation_dbref_remove : operation.ToString();
        }

        private static class Common
        {
            public static int DensityPixelsToPixels(int dp) => (int)(dp * Application.Context.Resources.DisplayMetrics.Density);
        }

        private static class TypeDefaultValues
        {
            public static readonly DateTime DefaultDate = DateTime.MinValue;
        }

        private class LinkedControlsDatastore
        {
            public LinearLayout layoutParent;
        }

        private enum APIResultEnum { OK, NotLogged }

        private class APILoginResult
        {
            public APIResultEnum apiresult;
            public string message;
        }

        // the session this code base keeps in AppSettings (SyncEngine logs in again when the server drops it)
        private class CBSessionData
        {
            public CBSessionData(Context context, string username)
            {
            }

            public APILoginResult ExpiredAPIToken(string agent) => AppSettings.SessionToken != Guid.Empty
                ? new APILoginResult { apiresult = APIResultEnum.OK }
                : new APILoginResult { apiresult = APIResultEnum.NotLogged, message = AppResources.Msg_MainMenu_session_closing };
        }

        // the action of an action button: CmdActionScript through SyncEngine (CallOperaAction), its answer shown
        private class JavascriptResult
        {
            readonly CustomStep _page;

            public JavascriptResult(CustomStep page)
            {
                _page = page;
            }

            public async void RunCustomJs(ActionButtonEntity entity, ImageView image, TextView text, View view, string url)
            {
                var fieldName = _page.listId[view.Id].Item1;
                var fieldDef = _page._activityDef.StepList.SelectMany(s => s.Fields).First(f => f.Name == fieldName);
                var result = await _page.CallOperaAction(fieldDef);
                ((FieldActionButtonEntity)view.Tag).ActionButtonEntity = result;
                _page.listModifiedControls[view.Id] = true;
                text.Text = result.Result;
                image.SetImageResource(result.IsError ? Resource.Drawable.svg_sync_problem : Resource.Drawable.svg_sync_success);
            }
        }

        private class CustomAlertDialog
        {
            readonly AlertDialog.Builder _builder;
            AlertDialog _dialog;

            public CustomAlertDialog(Context context, string title, string message, ModalResult buttons = ModalResult.None)
            {
                _builder = new AlertDialog.Builder(context).SetTitle(title).SetMessage(message);
                if (buttons == ModalResult.OK)
                    _builder.SetNeutralButton(AppResources.ButtonGeneric_ok, delegate { });
            }

            public Button NewButton(ModalResult result, string text, EventHandler click)
            {
                var button = new Button(Application.Context) { Text = text };
                button.Click += click;
                return button;
            }

            public void SetButtons(Button[] buttons)
            {
                foreach (var button in buttons)
                    _builder.SetNeutralButton(button.Text, delegate { button.CallOnClick(); });
            }

            public void ShowDialog(Activity activity)
            {
                _dialog = _builder.Create();
                _dialog.Show();
            }

            public void Dismiss() => _dialog?.Dismiss();
        }

        private enum ModalResult { None, OK }

        private class JsonPersistence
        {
            public string Export<T>(T value) => JsonConvert.SerializeObject(value);
        }

        // the step's pending attachments go into the activity's attachments (InsertCustomStepAtt)
        private static class Attachment
        {
            public static async Task<string> SaveTmpFilesToDbFilesAsync(CustomStep page, int scheduledActivityId)
            {
                try
                {
                    if (page._listActivityDataAttachment.Any())
                        await page.InsertCustomStepAtt(page._listActivityDataAttachment);
                    page._listActivityDataAttachment = new List<ActivityDataAttachment>();
                    return string.Empty;
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
        }

        private static class GlobalData
        {
            public static string DbPath
            {
                get
                {
                    using (var db = App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId))
                        return db.DatabasePath;
                }
            }
        }

        // the activity of the step is marked to be committed by the next sync
        private class ActivityDataDbRepo
        {
            public ActivityDataDbRepo(SQLite.SQLiteConnection db)
            {
            }

            public Task Update(string username, int scheduledActivityId, string stepName, int stepIndex, Dictionary<int, Tuple<string, TypeDef>> ids, Dictionary<int, bool> modified)
            {
                return new ActivityDbRepoAsync(App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId)).MarkScheduledActivityToBeCommitted(scheduledActivityId);
            }
        }

        private static class AttachmentHelper
        {
            public static void ShowAlertDialogRequestStop(Activity activity, bool stop)
            {
                new UserControls.UAlertDialog(activity, AppResources.Msg_MainMenu_session_closing);
            }
        }

        // this code base commits the step on the next sync (SyncEngine): the form is saved and handed back (SaveForm)
        private static class SyncHelper
        {
            public static bool IsLinkSteppingCapableFromCustomSteps(CustomStep page, int scheduledActivityId) => false;

            public static void BackSynchroniseData(CustomStep page, string stepName, int stepIndex, string username, int scheduledActivityId,
                int activityId, string timeout, bool isNewStep, bool isLinkedStep)
            {
                page.SaveForm(page.listId, page._stepName, page._stepIndex, true, page.listModifiedControls);
            }
        }

        private static class SynchronizingSteps
        {
            public static void EventStepSaved(CustomStep page, int scheduledActivityId, int stepIndex, bool isNewStep)
            {
                Logger.Logger.Default.Log($"Custom step {page._stepName} [{stepIndex}] of activity {scheduledActivityId} saved");
            }
        }

        private static class Constants
        {
            public static class Network
            {
                public const int QUICK_CALLBACK_TIMEOUT_MS = 5000;
            }
        }
    }

    public static class CustomStepExtensions
    {
        // nothing is uploaded at once: the next sync commits the step's data
        public static Task<rides.protocol.CommunicationResult> UploadActivityCustomStep(this ActivityDataDbRepoAsync repo, string username,
            int scheduledActivityId, StepDef stepDef, List<int> listActivityDataId, int stepIndex)
        {
            return Task.FromResult(rides.protocol.CommunicationResult.OK);
        }

        // the child layouts of a layout, as the step form walks them
        public static IEnumerator<LinearLayout> GetEnumerator(this LinearLayout layout)
        {
            for (int i = 0; i < layout.ChildCount; i++)
                if (layout.GetChildAt(i) is LinearLayout child)
                    yield return child;
        }

        public static List<View> GetAllChildren(this ViewGroup layout) => Enumerable.Range(0, layout.ChildCount).Select(layout.GetChildAt).ToList();

        extension(App)
        {
            // SyncEngine renews the session on each command: the token is always fresh
            public static DateTime ExpiringTimeToken => DateTime.UtcNow;

            public static Utils.UserCreds CurrentUserCreds
            {
                get => _currentUserCreds;
                set => _currentUserCreds = value;
            }
        }

        static Utils.UserCreds _currentUserCreds;

        extension(FieldLinkMasterEntity entity)
        {
            public LinkedStepReference Recovery => entity.LinkedSteps.FirstOrDefault();
        }

        extension(FieldDef def)
        {
            public string Title => def.Description;
        }

        extension(FieldLinkSlaveEntity entity)
        {
            public LinkedStepReference Recovery => entity.LinkedStepReference;
        }
    }
}

namespace Briteria.UserInterface.UserControls
{
    // the linked-to field's button (layout linked_to_reference): an image button
    public class UImageButton : ImageButton
    {
        public UImageButton(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Briteria.UserInterface.Utils
{
    public class UserCreds
    {
        public string User { get; set; }
    }
}

namespace rides.protocol
{
    public enum CommunicationResult { OK, Error }
}

// the Briteria piece names this namespace; this code base keeps nothing under it
namespace Briteria.UserInterface.MiscUtils
{
}
