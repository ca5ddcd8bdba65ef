/*
 * Read-only popup that shows one step passed in through intent extras: its number, short and long
 * text, an optional measured value, two check states and a list of attachment IDs, with "na"
 * marking each empty slot. The attachment IDs are looked up in the current user's database.
 * Tapping the picture cycles through the attachments that can be displayed, a long press opens the
 * current picture full screen, and the video button plays a video attachment after decrypting it.
 * The attachment list and the index of the one on screen are shared by the handlers and
 * ViewAttachment, and the step number goes back to the caller on close.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briteria.Common;
using static Briteria.Common.App;
using SQLite;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using System.Threading.Tasks;
using Android.Graphics;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Android.Net;
using Java.IO;
using System.IO;
using Briteria.UserInterface.Utils;
using Debug = System.Diagnostics.Debug;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Modal Popup", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class ModalPopup : UActivity
    {
        /// <summary>
        /// Sentinel the caller puts in any step extra that has no value; the comparisons below are
        /// exact, case-sensitive string matches.
        /// </summary>
        public const string ModalPopupEmptyValue = "na";
        private int _stepNum;
        private AttachmentDbRepo _attDbRepo;
        /// <summary>
        /// Index into _validAttachments of the attachment on screen, or null when no entry has a
        /// database record.
        /// </summary>
        private int? _currentAttachment;
        /// <summary>
        /// One entry per non-empty attachment slot, in slot order, including entries whose record
        /// was not found.
        /// </summary>
        private List<ViewAttachmentSupport> _validAttachments;

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.modalpopup_content;
        }

        /// <summary>
        /// Returns Ok with the step number and ReturnedPage "ModalPopup", so the caller can tell
        /// which step's popup closed; PreviousPage comes from the argument or else from the opening
        /// intent.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            var result = new Intent();
            if (previousPage != null) result.PutExtra("PreviousPage", previousPage);
            else result.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
            result.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);
            result.PutExtra("step_num", _stepNum);
            result.PutExtra("ReturnedPage", "ModalPopup");
            SetResult(Result.Ok, result);
            Finish();
        }

        protected override async void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;

            base.OnCreate(bundle);
            // Create your application here
            SetContentView(Resource.Layout.modalpopup);

            var modalPopup_body = FindViewById<LinearLayout>(Resource.Id.modalpopup_body);

            modalPopup_body.SetBackgroundResource(Resource.Drawable.bg_modal);

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;


            var userId = AppSettings.CurrentUser.UserId;
       
            // Opens a connection to the current user's database, used here only for attachment
            // lookups.
            SQLiteConnection dbConn = Briteria.Common.App.Storage.NewDbConnection(userId);
            _attDbRepo = new AttachmentDbRepo(dbConn);

            // The step number defaults to 0 when the extra is missing.
            _stepNum = Intent.GetIntExtra("step_num", 0);
            var step_short_descr = Intent.GetStringExtra("step_short_descr");
            var step_long_descr = Intent.GetStringExtra("step_long_descr");
            var step_meas_descr = Intent.GetStringExtra("step_measure_descr");
            var step_meas_value = Intent.GetStringExtra("step_measure_value");
            var step_checkb = Intent.GetBooleanArrayExtra("step_checkbox");
            var step_atts = Intent.GetStringArrayExtra("step_atts");

            FindViewById<TextView>(Resource.Id.modalpopup_step).Text = $"{AppResources.ActivitiesDetail_step} {_stepNum}";
            FindViewById<TextView>(Resource.Id.modalpopup_step).TextSize = 19;

            FindViewById<TextView>(Resource.Id.modalpopup_detail_short).Text = step_short_descr;
            FindViewById<TextView>(Resource.Id.modalpopup_detail_short).TextSize = 18;

            FindViewById<TextView>(Resource.Id.modalpopup_detail_long).Text = step_long_descr;
            FindViewById<TextView>(Resource.Id.modalpopup_detail_long).TextSize = 18;

            // The result field is display-only; the popup never changes the step.
            FindViewById<EditText>(Resource.Id.result_edittext).Enabled = false;

            // Expects step_measure_descr to be present. The measure row is shown only when it is
            // not "na", and a measure value of "na" shows as an empty field.
            if (!step_meas_descr.Equals(ModalPopupEmptyValue))
            {
                FindViewById<LinearLayout>(Resource.Id.result_value).Visibility = ViewStates.Visible;

                FindViewById<TextView>(Resource.Id.result_description).Text = step_meas_descr;
                FindViewById<EditText>(Resource.Id.result_edittext).Text = !step_meas_value.Equals(ModalPopupEmptyValue) ? step_meas_value : "";
            }

            // The checkbox array must hold at least two entries: index 0 is the NC state and index
            // 1 the Done state, and both boxes are shown disabled.
            FindViewById<CheckBox>(Resource.Id.modalpopup_detail_checkbox_NC).Checked = step_checkb[0];
            FindViewById<CheckBox>(Resource.Id.modalpopup_detail_checkbox_Done).Checked = step_checkb[1];
            FindViewById<CheckBox>(Resource.Id.modalpopup_detail_checkbox_NC).Enabled = false;
            FindViewById<CheckBox>(Resource.Id.modalpopup_detail_checkbox_Done).Enabled = false;

            _validAttachments = new List<ViewAttachmentSupport>();
            _currentAttachment = null;
            // Slot position sets the type: indices 0 to 2 are images and any later slot is a
            // video. For example, ["12","na","30","na","7"] yields three entries, with 12 and 30
            // as images and 7 as a video. Each non-"na" slot must parse as an integer.
            for (var i = 0; i < step_atts.Length; i++)
            {
                if(!step_atts[i].Equals(ModalPopupEmptyValue))
                {
                    var viewAttachmentSupport = new ViewAttachmentSupport
                    {
                        AttachmentId = Convert.ToInt32(step_atts[i]),
                        AttachmentType = i < 3 ? AttachmentType.Image : AttachmentType.Video
                    };
                    // The lookup can return null; such entries stay in the list but are skipped
                    // when choosing what to show.
                    viewAttachmentSupport.DbAttachment = _attDbRepo.FindByAttachmentId(viewAttachmentSupport.AttachmentId);
                    _validAttachments.Add(viewAttachmentSupport);

                    if (!_currentAttachment.HasValue && viewAttachmentSupport.DbAttachment != null)
                    {
                        _currentAttachment = _validAttachments.Count - 1; // set first found attachment as current
                    }
                }
            }

            if (_currentAttachment.HasValue && _validAttachments.Any())
            {
                var viewAttachmentSupport = _validAttachments[_currentAttachment.Value];
                ViewAttachment(viewAttachmentSupport);
            }
            else
            {
                // With nothing to show, both the picture and the no-image text are hidden, so the
                // attachment area stays blank.
                FindViewById<ImageView>(Resource.Id.modalpopup_detail_image).Visibility = ViewStates.Gone;
                FindViewById<TextView>(Resource.Id.modalpopup_detail_noImage).Visibility = ViewStates.Gone;
            }

            

            // Plays only when the current entry is a video with a database record; taps in any
            // other state are ignored.
            FindViewById<Button>(Resource.Id.btnVideo).Click += async (object sender, EventArgs args) =>
            {
                if (!_currentAttachment.HasValue)
                    return;

                var viewAttachmentSupport = _validAttachments[_currentAttachment.Value];
                if (viewAttachmentSupport == null || viewAttachmentSupport.DbAttachment == null || viewAttachmentSupport.AttachmentType != AttachmentType.Video)
                    return;

                await OpenVideo(viewAttachmentSupport.DbAttachment);
            };

            FindViewById<ImageView>(Resource.Id.modalpopup_detail_image).Click += (s, arg) =>
             {
                // Change attachment on one click
                if (!_validAttachments.Any())
                {
                    ViewAttachment(null);
                    return;
                }
                // With no current entry yet, the cycle starts at the first slot, whatever its
                // state.
                if (!_currentAttachment.HasValue)
                {
                    _currentAttachment = 0;
                }
                else
                {
                    var start = _currentAttachment.Value;
                    do
                    {
                        _currentAttachment = _currentAttachment + 1; // increment
                        if (_currentAttachment.Value == _validAttachments.Count)
                            _currentAttachment = 0; // return to first
                    } while (_currentAttachment.Value != start && (_validAttachments[_currentAttachment.Value].DbAttachment == null || _validAttachments[_currentAttachment.Value].DbAttachment.ToDownload));
                }
                ViewAttachment(_validAttachments[_currentAttachment.Value]);
             };

            FindViewById<LinearLayout>(Resource.Id.modalpopup_body).Click += (s, arg) =>
            {
            };

            // A long press opens the current picture alone in ImageFullScreen. It prefers the
            // decrypted full file and falls back to the thumbnail; with neither on disk, nothing
            // opens.
            FindViewById<ImageView>(Resource.Id.modalpopup_detail_image).LongClick += (s, arg) =>
            {
                // Open image on long hold

                if (!_currentAttachment.HasValue)
                    return;

                if (_validAttachments[_currentAttachment.Value] == null)
                    return;

                var viewAttachmentSupport = _validAttachments[_currentAttachment.Value];
                if (viewAttachmentSupport.DbAttachment == null)
                    return;

                var imagePath = string.Empty;
                if(!string.IsNullOrEmpty(viewAttachmentSupport.DbAttachment.FullFilePath) && System.IO.File.Exists(viewAttachmentSupport.DbAttachment.FullFilePath))
                {
                    var result = CryptoHelper.DecryptAttachment(viewAttachmentSupport.DbAttachment);
                    if(result.Success)
                    {
                        imagePath = result.DestinationFile;
                    }
                }
                if (string.IsNullOrEmpty(imagePath) && !string.IsNullOrEmpty(viewAttachmentSupport.DbAttachment.ThumbFilePath) && System.IO.File.Exists(viewAttachmentSupport.DbAttachment.ThumbFilePath))
                {
                    imagePath = viewAttachmentSupport.DbAttachment.ThumbFilePath;
                }

                if (string.IsNullOrEmpty(imagePath)) return;

                Intent intent = new Intent(this, typeof(ImageFullScreen));
                intent.PutExtra("ImageFullScreen_GalleryMode", false);
                intent.PutStringArrayListExtra("ImageFullScreen_ImagePaths", new List<string> { imagePath });
                StartActivity(intent);
            };
        }

        private void ViewAttachment(ViewAttachmentSupport va)
        {
            if (va == null || va.DbAttachment == null || va.DbAttachment.ToDownload)
            {
                FindViewById<ImageView>(Resource.Id.modalpopup_detail_image).Visibility = ViewStates.Gone;
                FindViewById<TextView>(Resource.Id.modalpopup_detail_noImage).Visibility = ViewStates.Visible;
                return;
            }

            
            FindViewById<TextView>(Resource.Id.modalpopup_detail_noImage).Visibility = ViewStates.Gone;
            FindViewById<ImageView>(Resource.Id.modalpopup_detail_image).Visibility = ViewStates.Visible;

            if (va.AttachmentType == AttachmentType.Image)
            {
                FindViewById<Button>(Resource.Id.btnVideo).Visibility = ViewStates.Gone;

                // The thumbnail is set first and is replaced below by the decrypted full file when
                // one is available.
                FindViewById<ImageView>(Resource.Id.modalpopup_detail_image).SetImageURI(Android.Net.Uri.Parse(va.DbAttachment.ThumbFilePath));

                var imagePath = string.Empty;
                if (!string.IsNullOrEmpty(va.DbAttachment.FullFilePath) && System.IO.File.Exists(va.DbAttachment.FullFilePath))
                {
                    var result = CryptoHelper.DecryptAttachment(va.DbAttachment);
                    if (result.Success)
                    {
                        imagePath = result.DestinationFile;
                    }
                }
                if (string.IsNullOrEmpty(imagePath) && !string.IsNullOrEmpty(va.DbAttachment.ThumbFilePath) && System.IO.File.Exists(va.DbAttachment.ThumbFilePath))
                {
                    imagePath = va.DbAttachment.ThumbFilePath;
                }
                // Neither file exists on disk, so the picture is swapped for the no-image text.
                if (string.IsNullOrEmpty(imagePath))
                {
                    FindViewById<TextView>(Resource.Id.modalpopup_detail_noImage).Visibility = ViewStates.Visible;
                    FindViewById<ImageView>(Resource.Id.modalpopup_detail_image).Visibility = ViewStates.Gone;
                    return;
                }
                FindViewById<ImageView>(Resource.Id.modalpopup_detail_image).SetImageURI(Android.Net.Uri.Parse(imagePath));
  
            }
            else
            {
                // Videos show a placeholder icon and the play button instead of a frame from the
                // file.
                var btnVideo = FindViewById<Button>(Resource.Id.btnVideo);
                btnVideo.Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.modalpopup_detail_image).SetImageResource(Resource.Drawable.ic_video);

                FindViewById<ImageView>(Resource.Id.modalpopup_detail_image).Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Files still marked ToUpload are opened from FullFilePath as they are. All others are
        /// decrypted first, and a failed decryption opens nothing.
        /// </summary>
        private async Task OpenVideo(DB_Attachment attachment)
        {
            var path = string.Empty;
            if(attachment.ToUpload)
            {
                path = attachment.FullFilePath;
            }
            else
            {
                var result = await CryptoHelper.DecryptAttachmentAsync(attachment);
                if (!result.Success) return;
                path = result.DestinationFile;
            }

            FileManager.OpenAVI(path, this);
        }
    }

    /// <summary>
    /// Pairs an attachment ID and its slot-based type with the matching database record, which is
    /// null when the ID is not found.
    /// </summary>
    class ViewAttachmentSupport
    {
        public int AttachmentId { get; set; }
        public AttachmentType AttachmentType { get; set; }
        public DB_Attachment DbAttachment { get; set; }
    }
}
