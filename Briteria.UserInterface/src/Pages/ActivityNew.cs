/*
 * Runs one screen that either creates a new activity or ticket, or works on an existing scheduled
 * activity chosen from a list. OnCreate reads list ids, position and flags from the launching
 * intent, loads the activity with the user's participation and attachments, and builds the form
 * rows and buttons. Child pages report back through OnActivityResult into the selected
 * ride/category, the notes row and four pending-attachment lists. The save paths write those
 * fields and lists to storage and then clear the lists. Swipes and the back key go through
 * SaveChanges before the page finishes.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Android.Text;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Briteria.Storage;
using Briteria.Storage.Repositories;
using Briteria.Storage.Entities;
using Briteria.Logger;
using Briteria.Common;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Enums;
using Briteria.UIEntities.Entities.Enum;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Sync;
using Briteria.UserInterface.Helpers;
using Android.Content.PM;
using rides.protocol;
using ActivityType = Briteria.UIEntities.Enums.ActivityType;

namespace Briteria.UserInterface.Pages
{		
	[Activity(Label = "Execute Activity", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]	
    class ActivityNew : UActivity, GestureDetector.IOnGestureListener
    {
        /// <summary>
        /// Turns horizontal flings into moves to the neighbouring entry of the activity list.
        /// Pending edits are offered for saving first, and only then does the page close.
        /// </summary>
        private class SwipeListener : GestureDetector.SimpleOnGestureListener
        {
            /// <summary>
            /// Owning page whose list position, id array and save logic the fling handler reads and
            /// drives.
            /// </summary>
            private ActivityNew _parent;
            public SwipeListener(ActivityNew parent)
            {
                _parent = parent;
            }

            /// <summary>
            /// A fling counts as a swipe only when both the horizontal distance and the horizontal
            /// speed exceed the pixel value ConvertDpToPixel gives for 100 dp. For example, if that
            /// value is 200, a fling from x=500 to x=200 at 900 px/s is a left swipe (300 &gt; 200,
            /// 900 &gt; 200).
            /// </summary>
            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                // Finger moved right to left, so the next entry is wanted; the bound check keeps
                // the position inside the id array.
                if(e1.GetX() - e2.GetX() > PlatformHelper.ConvertDpToPixel(100, _parent) && Math.Abs(velocityX) > PlatformHelper.ConvertDpToPixel(100, _parent))
                {
                    //onleftswipe
                    if(_parent._currentPosition < _parent._activityIds.Length-1)
                    {
        				// The move happens inside the continuation, so it runs only after the user
        				// answers the save prompt with Yes or No, or at once when nothing changed.
        				_parent.SaveChanges(() => {
                            _parent.OpenScheduledActivity(false);
                        });
                        // Returning true consumes the fling so DispatchTouchEvent stops it from
                        // reaching the views below.
                        return true;
                    }
                }
                else if(e2.GetX() - e1.GetX() > PlatformHelper.ConvertDpToPixel(100, _parent) && Math.Abs(velocityX) > PlatformHelper.ConvertDpToPixel(100, _parent))
                {
                    //onrightswipe
                    if(_parent._currentPosition > 0)
                    {
                        // Mirror of the left swipe: move back one entry, but only when the current
                        // entry is not the first.
                        _parent.SaveChanges(() => {
                            _parent.OpenScheduledActivity(true);
                        });
		                return true;
                    }
                }
                // Too short, too slow, or already at the end of the list in that direction: the
                // gesture is left unhandled.
                return false;
            }
        }

		/// <summary>
		/// Editable title row, created only when no existing activity was loaded; otherwise
		/// _titleView shows the stored name. GetActivityTitle picks whichever of the two exists.
		/// </summary>
		private UGen_EditText _titleText;
		private UGen_TableTextView _titleView;
        private UGen_ListItemButton _selectSubjectView;
		/// <summary>
		/// Three mutually exclusive priority cells (high, medium, low); GetSelectedPriority reads
		/// them in that order.
		/// </summary>
		private UGen_TableCheckBox _priorityView;
		/// <summary>
		/// Activity type row; it has four selectable cells for a plain new activity and one fixed
		/// cell in the other two modes.
		/// </summary>
		private UGen_TableCheckBox _typeView;
        private UGen_EditText _myNotesView;
        /// <summary>
        /// Time-spent picker, created only for an existing activity, so code that reads it assumes
        /// _activity was loaded in OnCreate.
        /// </summary>
        private UGen_SelectTime _selectTimeView;
		/// <summary>
		/// Attachments already stored for the loaded activity, shared across its participations;
		/// they are used for counts and display and are never written back as a whole.
		/// </summary>
		private List<DB_Attachment> _attachments = new List<DB_Attachment>();
		private UGen_TableButtons _attachmentsView;

        /// <summary>
        /// Attachments added on ActivityAttachments but not stored yet, one list per content type.
        /// The save paths stamp ContentId from the list an item sits in, so the list decides its
        /// type.
        /// </summary>
        private List<DB_Attachment> _pendingAttImages = new List<DB_Attachment>();
        private List<DB_Attachment> _pendingAttVideos = new List<DB_Attachment>();
        private List<DB_Attachment> _pendingAttAudios = new List<DB_Attachment>();
        private List<DB_Attachment> _pendingAttFiles = new List<DB_Attachment>();
        /// <summary>
        /// Ids of stored attachments the user removed; deletion in storage waits until a save.
        /// Duplicates are filtered out when ids are added.
        /// </summary>
        private List<int> _deletedAttachmentIds = new List<int>();

        /// <summary>
        /// Parallel arrays from the list page: server ids and local ids as strings, where an empty
        /// string means no local id. _currentPosition indexes both.
        /// </summary>
        private int[] _activityIds;
        private string[] _activityLocalIds;
		private int _currentPosition = 0;
		private ScheduledActivityEx _activity;
		private ActivityPartecipationEx _partecipation;
		private GestureDetector _gestureDetector;
		/// <summary>
		/// Current subject choice; a ride and a category may each be null, and the mandatory-field
		/// checks need at least one of them set.
		/// </summary>
		private int? _selectedRideId = null;
        private int? _selectedCategoryId = null;
        /// <summary>
        /// Ride found from the RideId extra when the page is opened for a given ride; only its name
        /// is shown.
        /// </summary>
        private DB_Ride _plcAlarmRide = null;
        /// <summary>
        /// Reported back to the caller as ActivityChanged so it can tell whether anything was
        /// stored; seeded from the incoming intent so the flag survives list navigation.
        /// </summary>
        private bool _activityStateChanged = false;
        /// <summary>
        /// Guest users work in ticket mode: creating yields a ticket, there is no
        /// create-and-execute button, and SaveChanges refuses to insert.
        /// </summary>
        private bool _ticketMode = false;

		/// <summary>
		/// Moves one step along the list and reports the new position and slide direction to the
		/// launching page. This page does not open the neighbour itself. Example: position 2 with
		/// previous=true gives ActivityListPosition 1 and a left-to-right transition.
		/// </summary>
		private void OpenScheduledActivity(bool previous)
        {
            var resultIntent = new Intent();
            if(previous)
            {
                _currentPosition--;
                resultIntent.PutExtra("TransitionForNextPage", (int)Common.RRConstants.Transition.LeftToRight);
            }
            else
            {
                _currentPosition++;
                resultIntent.PutExtra("TransitionForNextPage", (int)Common.RRConstants.Transition.RightToLeft);
            }
			resultIntent.PutExtra("ActivityListPosition", _currentPosition);
            resultIntent.PutExtra("ActivityChanged", false);
			// Canceled with ActivityChanged=false here; SaveChanges has already stored or
			// discarded edits before this runs.
			SetResult(Result.Canceled, resultIntent);			
			Finish();
		}

		override protected int TopLayoutResourceId()
		{
			return Resource.Id.BriteriaMenuTopBar;
		}

		/// <summary>
		/// Closes the page with the page to return to, a left-to-right transition and whether
		/// anything was stored. When no page name is given, the one that opened this page is passed
		/// back.
		/// </summary>
		public override void OnBack(string previousPage = null)
		{
			var resultIntent = new Intent ();
			resultIntent.PutExtra ("PreviousPage", previousPage != null?previousPage:this.Intent.GetStringExtra ("PreviousPage"));
			resultIntent.PutExtra ("Transition", (int)Common.RRConstants.Transition.LeftToRight);
            resultIntent.PutExtra("ActivityChanged", _activityStateChanged);
			SetResult (Result.Canceled, resultIntent);			
			Finish ();
		}

		/// <summary>
		/// Shows _startTime as zero-padded hours and minutes, so 9:05 appears as "09:05", and
		/// mirrors the same time into the picker row.
		/// </summary>
		override protected void UpdateDateTimeDisplay()
		{
			FindViewById<TextView> (Resource.Id.top_bar_date).Text = string.Format ("{0:00}:{1:00}", _startTime.Hour, _startTime.Minute);
			_selectTimeView.SetTime (_startTime);
		}

		override protected void OnResume()
		{
			base.OnResume ();
			// Points the broadcast receiver at this page, since the page that was in front before
			// may have been replaced.
			AppServices.Broadcast.UpdateReceiverContext (this);
			RefreshNetworkStatus ();
		}

		/// <summary>
		/// Builds the whole form. There are three modes, tested again by later methods: an existing
		/// activity loaded from the list extras, a new activity for a RideId extra, and a plain new
		/// activity. Every row added below depends on which mode applies.
		/// </summary>
		override protected void OnCreate (Bundle bundle)
		{
			((UnhandledExceptionApplication)Application).CurrentActivity = this;
			base.OnCreate (bundle);    

			SetContentView (Resource.Layout.ActivityNew);						
            // Breadcrumb path shown as the page title; it is also handed on to child pages so they
            // show the same trail.
            var activityNewPath = Intent.GetStringArrayListExtra("ActivityNewPath").ToList();
            _activityIds = Intent.GetIntArrayExtra("ActivityListIds");
            _activityLocalIds = Intent.GetStringArrayExtra("ActivityListLocalIds");
			// Position defaults to 0, so without list extras the first entry would be used.
			_currentPosition = Intent.GetIntExtra("ActivityListPosition", 0);
            _activityStateChanged = Intent.GetBooleanExtra("ActivityChanged", false);
            _ticketMode = AppSettings.CurrentUser.IsGuest;
			Init (activityNewPath);			

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = ScreenOrientation.Portrait;

			// Both list extras mean an existing activity is opened; without them the page creates
			// a new one and _activity stays null.
			if(Intent.HasExtra("ActivityListIds") && Intent.HasExtra("ActivityListPosition"))
			{				
				if(_activityIds.Length > 1)
				{
					// Appends position and id to the last breadcrumb item. Example: "Activities",
					// position 0 of 3, id 42 becomes "Activities 1/3 Id: 42". Swiping is enabled
					// only for multi-item lists and can be switched off by the DisableOnFling
					// extra.
					activityNewPath[activityNewPath.Count-1] = string.Format("{0} {1}/{2} Id: {3}", activityNewPath[activityNewPath.Count-1], _currentPosition+1, _activityIds.Length, _activityIds[_currentPosition]);
					if(!Intent.GetBooleanExtra("DisableOnFling", false))
					{
						_gestureDetector = new GestureDetector(this, new SwipeListener(this));
					}
				}
				else
				{
					activityNewPath[activityNewPath.Count-1] = string.Format("{0} Id: {1}", activityNewPath[activityNewPath.Count-1], _activityIds[_currentPosition]);
				}
				var userId = AppSettings.CurrentUser.UserId;
				var dbConn = App.Storage.NewDbConnection (userId);
				var actDbRepo = new ActivityDbRepo (dbConn);
                var utilDbRepo = new UtilDbRepo(dbConn);
                // The local id arrives as text: an empty string gives null, and "17" gives 17.
                int? localId = (string.IsNullOrEmpty(_activityLocalIds[_currentPosition])?(int?)null:(int?)Convert.ToInt32(_activityLocalIds[_currentPosition]));
				_activity = actDbRepo.GetScheduledActivity (_activityIds [_currentPosition], localId, true);				
				// The activity may not be in local storage yet; the user is told it is being
				// updated and the page closes before any view is built.
				if (_activity == null)
				{
					Toast.MakeText (this, AppResources.Msg_Generic_updating_activities, ToastLength.Short).Show();
					Finish ();
					return;
				}
				// The current user's own participation; it is null when the user has not taken
				// part yet, and one is inserted on first save.
				_partecipation = _activity.Partecipations.FirstOrDefault(p => p.User.UserId == userId);
				var attDbRepo = new AttachmentDbRepo(dbConn);
				_attachments = attDbRepo.GetScheduledActivityAttachments(_activity.ScheduledActivityId);
			}
			
			SetPageTitle (activityNewPath);

			// Every row is added to main_container with full width and content height.
			var containerLayoutParams = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);            
			// A new activity gets an editable title; an existing one shows its stored name
			// read-only in a one-cell table.
			if(_activity == null)
			{				
				_titleText = new UGen_EditText (this);
				_titleText.Init (FindViewById<LinearLayout> (Resource.Id.main_container), false);
				_titleText.SetTextBold (true, true);
				_titleText.Set (AppResources.ActivitiesDetail_title, AppResources.ActivityNew_title_wmk, string.Empty);
				_titleText.SetSeparatorSize (1, WidthScreen * 3.0f/8);
				FindViewById<LinearLayout> (Resource.Id.main_container).AddView (_titleText.View, containerLayoutParams);
			}
			else
			{
				_titleView = new UGen_TableTextView (this);
				_titleView.Init (FindViewById<LinearLayout> (Resource.Id.main_container), false);
				_titleView.SetTableSize (1, 1);				
				_titleView.SetElement(0, 0, AppResources.ActivitiesDetail_title, _activity.ScheduledName, null);
				_titleView.SetTextBold(0, 0, true, true);
				_titleView.SetSeparatorSize (1, WidthScreen * 3.0f/8);
				FindViewById<LinearLayout> (Resource.Id.main_container).AddView (_titleView.View, containerLayoutParams);
			}

			_priorityView = new UGen_TableCheckBox (this);
			_priorityView.Init (FindViewById<LinearLayout> (Resource.Id.main_container), false);
			_priorityView.SetTableSize (1, 3, true);
			_priorityView.SetTextBold(0, 0, true, true);
			// New activities start with no priority checked and cells editable; existing ones tick
			// the cell matching the stored urgency code.
			if(_activity == null)
			{			
				_priorityView.SetElement(0, 0, AppResources.CommonActivities_priority_title, AppResources.CommonActivities_priority_high, Resource.Drawable.priority_high, false, false);
				_priorityView.SetElement(0, 1, string.Empty, AppResources.CommonActivities_priority_medium, Resource.Drawable.priority_medium, false, false);
				_priorityView.SetElement(0, 2, string.Empty, AppResources.CommonActivities_priority_low, Resource.Drawable.priority_low, false, false);
			}
			else
			{				
				_priorityView.SetElement(0, 0, AppResources.CommonActivities_priority_title, AppResources.CommonActivities_priority_high, Resource.Drawable.priority_high, _activity.UrgencyCode.UrgencyCodeId == (int)ActivityUrgency.VeryUrgent, true);
				_priorityView.SetElement(0, 1, string.Empty, AppResources.CommonActivities_priority_medium, Resource.Drawable.priority_medium, _activity.UrgencyCode.UrgencyCodeId == (int)ActivityUrgency.Urgent, true);
				_priorityView.SetElement(0, 2, string.Empty, AppResources.CommonActivities_priority_low, Resource.Drawable.priority_low, _activity.UrgencyCode.UrgencyCodeId == (int)ActivityUrgency.NotUrgent, true);
			}
			// At least one and at most one priority must be ticked, so once set the priority
			// cannot be cleared, only switched.
			_priorityView.MinSelectedChecked = 1;
			_priorityView.MutualExclusionChecked = true;
			_priorityView.SetSeparatorSize (1, WidthScreen * 3.0f/8);
			FindViewById<LinearLayout> (Resource.Id.main_container).AddView (_priorityView.View, containerLayoutParams);

            _selectSubjectView = new UGen_ListItemButton(this);
            _selectSubjectView.Init(FindViewById<LinearLayout>(Resource.Id.main_container), false);
            _selectSubjectView.SetTextBold(true, true);
            _selectSubjectView.Set(null, AppResources.CommonActivities_select_category_title, true);
            _selectSubjectView.SetSeparatorSize(0, 0);

            // A scanned QR code preselects the subject. For ride and category codes the first
            // child of the category tree's root is used; for spare-part codes the first ride with
            // spare parts is used, if there is one.
            var qrCode = QrCodeHelper.CurrentQrCode;
            bool has_child = false;

            if (qrCode.EntityCodeType == QrCodeEntityType.Ride || qrCode.EntityCodeType == QrCodeEntityType.Category)
            {
                var categoryTree = new UtilDbRepo(App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId)).GetCategoryTree();
                // has_child records whether that node has children; it later decides whether
                // tapping the subject row may open the selector.
                if (categoryTree.ChildNodes[0].ChildNodes != null && categoryTree.ChildNodes[0].ChildNodes.Count > 0)
                {
                    has_child = true;
                }
                _selectedRideId = categoryTree.ChildNodes[0].RideId;
                _selectedCategoryId = categoryTree.ChildNodes[0].CategoryId;
                _selectSubjectView.SetBody(categoryTree.ChildNodes[0].Description, null);
            }
            else if (qrCode.EntityCodeType == QrCodeEntityType.SparePart)
            {
                var ridesList = new UtilDbRepo(App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId)).GetRideWithSpareParts(false);
                if(ridesList.Count > 0)
                {
                    _selectedRideId = ridesList[0].RideId;
                    _selectedCategoryId = null;
                    _selectSubjectView.SetBody(ridesList[0].Name, null);
                }
            }

			// Plain new activity: the subject row gets an arrow and opens SelectCategories,
			// limited to exactly one selection, with the current choice preselected.
			if(_activity == null && !Intent.HasExtra("RideId"))
			{			
                _selectSubjectView.SetImageArrow(Resource.Drawable.arrow_blue_right);
                _selectSubjectView.View.Click += (object sender, EventArgs arg) => {
                    // Tapping does nothing when a QR code of type Ride or SparePart fixed the
                    // subject, or when any other non-None code led to a node without children.
                    // With no QR code the selector always opens.
                    if (qrCode.EntityCodeType != QrCodeEntityType.None && (qrCode.EntityCodeType == QrCodeEntityType.Ride || qrCode.EntityCodeType == QrCodeEntityType.SparePart || !has_child))
                    {
                        return;
                    }
                    var selectSubject = new Intent(this, typeof(SelectCategories));
                    selectSubject.PutExtra("PreviousPage", "ActivityNew");                    
                    selectSubject.PutStringArrayListExtra("SelectSubject_Path", Intent.GetStringArrayListExtra("ActivityNewPath"));
                    selectSubject.PutExtra("SelectSubject_MinSelectedItems", 1);
                    selectSubject.PutExtra("SelectSubject_MaxSelectedItems", 1);
                    if (_selectedRideId != null)
                    {
                        selectSubject.PutExtra("SelectSubject_SelectedRideIds", new int[] { _selectedRideId.Value });
                    }
                    if (_selectedCategoryId != null)
                    {
                        selectSubject.PutExtra("SelectSubject_SelectedCategoryIds", new int[] { _selectedCategoryId.Value });
                    }
                    // The choice comes back through OnActivityResult under ReturnedPage
                    // "SelectSubject".
                    StartActivityForResult(selectSubject, 0);
                    OverridePendingTransition(Resource.Animation.pop_in, Resource.Animation.hold_still);
                };
			}
            else if (_activity == null && Intent.HasExtra("RideId"))
			{
				var conn = App.Storage.NewDbConnection (AppSettings.CurrentUser.UserId);
				_selectedRideId = Intent.GetIntExtra("RideId", 0);
				_plcAlarmRide = conn.Find<DB_Ride>(_selectedRideId.GetValueOrDefault());
				if(_plcAlarmRide != null)
				{
					_selectSubjectView.SetBody(_plcAlarmRide.Name, null);
				}
			}
			else if(_activity != null)
			{
				if(_activity.Ride != null)
				{
					_selectedRideId = _activity.Ride.RideId;
					_selectSubjectView.SetBody(_activity.Ride.Name, null);
				}
				else if(_activity.Category != null)
				{
					_selectedCategoryId = _activity.Category.CategoryId;
					_selectSubjectView.SetBody(_activity.Category.Description, null);
				}
			}			

			FindViewById<LinearLayout> (Resource.Id.main_container).AddView (_selectSubjectView.View, containerLayoutParams);

			_typeView = new UGen_TableCheckBox (this);
			_typeView.Init (FindViewById<LinearLayout> (Resource.Id.main_container), false);
			_typeView.SetSeparatorSize (1, WidthScreen * 3.0f/8);
			// The type row follows the same three modes. Only a plain new activity offers four
			// exclusive choices with one required; for a RideId the type is fixed to Assistance,
			// and for an existing activity it shows the stored type.
			if(_activity == null && !Intent.HasExtra("RideId"))
			{
				_typeView.SetTableSize (1, 4, true);
				_typeView.SetTextBold(0, 0, true, true);
				_typeView.SetElement(0, 0, AppResources.ActivityNew_type, ActivityType.CheckAndMaintenance.GetDescription(this), Resource.Drawable.service_icon, null, false);
				_typeView.SetElement(0, 1, string.Empty, ActivityType.Assistance.GetDescription(this), Resource.Drawable.maintenance_icon, null, false);
				_typeView.SetElement(0, 2, string.Empty, ActivityType.Inspection.GetDescription (this), Resource.Drawable.inspection_icon, null, false);
				_typeView.SetElement(0, 3, string.Empty, ActivityType.Generic.GetDescription(this), Resource.Drawable.service_icon, null, false);
				_typeView.MinSelectedChecked = 1;
				_typeView.MutualExclusionChecked = true;
			}
			else if(_activity == null && Intent.HasExtra("RideId"))
			{
				_typeView.SetTableSize (1, 1);
				_typeView.SetTextBold(0, 0, true, true);
				_typeView.SetElement(0, 0, AppResources.ActivitiesDetail_type, ActivityType.Assistance.GetDescription(this), Resource.Drawable.service_icon, null, false);		
			}
			else if(_activity != null)
			{
				_typeView.SetTableSize(1, 1);
				_typeView.SetTextBold(0, 0, true, true);
				if(_activity.ActivityType == ActivityType.Inspection)
					_typeView.SetElement(0, 0, AppResources.ActivitiesDetail_type, _activity.ActivityType.GetDescription(this)+" ", Resource.Drawable.inspection_icon, null, false);
				else if(_activity.ActivityType == ActivityType.CheckAndMaintenance)
					_typeView.SetElement(0, 0, AppResources.ActivitiesDetail_type, _activity.ActivityType.GetDescription(this)+" ", Resource.Drawable.maintenance_icon, null, false);
				else if(_activity.ActivityType == ActivityType.Assistance)
					_typeView.SetElement(0, 0, AppResources.ActivitiesDetail_type, _activity.ActivityType.GetDescription(this)+" ", Resource.Drawable.service_icon, null, false);
                else if (_activity.ActivityType == ActivityType.Generic)
                    _typeView.SetElement(0, 0, AppResources.ActivitiesDetail_type, _activity.ActivityType.GetDescription(this) + " ", Resource.Drawable.service_icon, null, false);
            }

			FindViewById<LinearLayout> (Resource.Id.main_container).AddView (_typeView.View, containerLayoutParams);

            _myNotesView = new UGen_EditText (this);
			_myNotesView.Init(FindViewById<LinearLayout> (Resource.Id.main_container), false);
			_myNotesView.SetTextBold(true, true);
			_myNotesView.Set(AppResources.ActivitiesExecute_add_notes, AppResources.ActivitiesExecute_notes_wmk, _partecipation != null?_partecipation.Note:null);
			_myNotesView.SetSeparatorSize(1, WidthScreen * 3.0f/8);
			_myNotesView.SetBodySingleLine(false);
            var notesEditText = _myNotesView.View.FindViewById<EditText>(Resource.Id.editTextValue);
            //disable default android edit keyboard; activate EditTextPage when tapping on the control
            notesEditText.InputType = InputTypes.Null;
            notesEditText.Click += (object sender, EventArgs arg) => {
                Intent editTextPageIntet = new Intent(this, typeof (EditTextPage));
                editTextPageIntet.PutStringArrayListExtra ("EditTextPage_Path", Intent.GetStringArrayListExtra ("ActivityNewPath"));		        
		        editTextPageIntet.PutExtra ("EditTextPage_Title", _myNotesView.GetTitle());
		        editTextPageIntet.PutExtra ("EditTextPage_Subtitle", string.Empty);
		        editTextPageIntet.PutExtra ("EditTextPage_BodyHint", _myNotesView.GetHint());
                editTextPageIntet.PutExtra ("EditTextPage_BodyText", _myNotesView.GetBody());
                editTextPageIntet.PutExtra ("PreviousPage", "ActivityNew");
                // For an existing activity every participation is serialized to XML and sent
                // along, so the edit page can show the other participants' notes.
                if(_activity != null)
                {
                    var partecipationsXml = new List<string>();
                    foreach (var p in _activity.Partecipations)
                    {
                        partecipationsXml.Add(SerDes.ObjectToXmlString(p));
                    }
			        editTextPageIntet.PutStringArrayListExtra ("EditTextPage_Partecipations", partecipationsXml);
                }
		        StartActivityForResult(editTextPageIntet, 0);
				OverridePendingTransition (Resource.Animation.pop_in, Resource.Animation.hold_still);
            };
			FindViewById<LinearLayout> (Resource.Id.main_container).AddView (_myNotesView.View, containerLayoutParams);

			// Time spent is recorded per participation, so the picker exists only for an existing
			// activity and starts at the stored hours and minutes, or at 00:00 when the user has
			// none.
			if(_activity != null)
			{
				_selectTimeView = new UGen_SelectTime (this);
				_selectTimeView.Init (FindViewById<LinearLayout> (Resource.Id.main_container), false);
				_selectTimeView.SetTextBold (true, true);
				_selectTimeView.SetText (AppResources.TravelDetails_time_spent);
				_startTime = DateTime.Today.AddHours (_partecipation != null ? _partecipation.Hour.GetValueOrDefault() : 0).AddMinutes (_partecipation != null ? _partecipation.Minute.GetValueOrDefault() : 0);
				_selectTimeView.SetTime (_startTime);
				FindViewById<LinearLayout> (Resource.Id.main_container).AddView (_selectTimeView.View, containerLayoutParams);
			}

            // Four attachment buttons: images, videos, audios and files, where "files" means any
            // content id other than the first three. Each badge shows the stored count, or "+"
            // when there are none.
            _attachmentsView = new UGen_TableButtons(ApplicationContext);
            _attachmentsView.Init(FindViewById<LinearLayout>(Resource.Id.main_container), false);
            _attachmentsView.SetTableSize(1, 4);
            _attachmentsView.SetTitle(AppResources.AttachmentOperation_add_generic);           
            _attachmentsView.SetTitleBold(true);
            //images
            int numImg = _attachments.Count(a => a.ContentId == (int)ConstContent.Images);
            var btnImg = new ImageView(this);
            btnImg.Click += (object sender, EventArgs arg) => {
                var parameter = new List<string>();                
                // Stored attachments of this type that are marked deleted are left out, and
                // pending ones are sent separately, so the attachments page can tell stored items
                // from unsaved ones.
                foreach(var att in _attachments.Where(a => (a.ContentId == (int)ConstContent.Images) && !_deletedAttachmentIds.Contains(a.Id)))
                {
                    var attXml = SerDes.ObjectToXmlString(att);
                    parameter.Add(attXml);                    
                }
                var unsavedAttachmentsShow = new List<string>();
                foreach(var att in _pendingAttImages)
                {
                    var attXml = SerDes.ObjectToXmlString(att);
                    unsavedAttachmentsShow.Add(attXml);
                }
                Intent activityAttachments = new Intent(this, typeof(ActivityAttachments));
                activityAttachments.PutStringArrayListExtra ("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityNewPath"));
                activityAttachments.PutExtra("PreviousPage", "ActivityNew");
                activityAttachments.PutExtra ("AttachmentsType", (int)ConstContent.Images);
                activityAttachments.PutStringArrayListExtra ("Attachments", parameter);
                activityAttachments.PutStringArrayListExtra("UnsavedAttachments", unsavedAttachmentsShow);
                // The page returns the full unsaved list and any deleted ids; OnActivityResult
                // replaces the matching pending list and refreshes the badge.
                activityAttachments.PutExtra ("CanAddAttachment", true);
                activityAttachments.PutExtra ("ReadonlyMode", false);
                StartActivityForResult(activityAttachments, 0);
                OverridePendingTransition (Resource.Animation.pop_in, Resource.Animation.hold_still);
            };
            _attachmentsView.SetElement(0, 0, Resource.Drawable.image_attachment, AppResources.ButtonGeneric_images);
            if (numImg == 0)
            {
                _attachmentsView.SetImageNumber(0, 0, "+", btnImg, Resource.Drawable.attachment_number_badge);
            }
            else
            {
                _attachmentsView.SetImageNumber(0, 0, numImg.ToString(), btnImg, Resource.Drawable.attachment_number_badge_full);
            }
            //videos
            int numVideo = _attachments.Count(a => a.ContentId == (int)ConstContent.Videos);
            var btnVideo = new ImageView(this);
            btnVideo.Click += (object sender, EventArgs arg) => {               
                var parameter = new List<string>();                
                foreach(var att in _attachments.Where(a => (a.ContentId == (int)ConstContent.Videos) && !_deletedAttachmentIds.Contains(a.Id)))
                    {
                    var attXml = SerDes.ObjectToXmlString(att);
                    parameter.Add(attXml);                    
                }
                var unsavedAttachmentsShow = new List<string>();
                foreach(var att in _pendingAttVideos)
                {
                    var attXml = SerDes.ObjectToXmlString(att);
                    unsavedAttachmentsShow.Add(attXml);
                }
                Intent activityAttachments = new Intent(this, typeof(ActivityAttachments));
                activityAttachments.PutStringArrayListExtra ("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityNewPath"));
                activityAttachments.PutExtra("PreviousPage", "ActivityNew");
                activityAttachments.PutExtra ("AttachmentsType", (int)ConstContent.Videos);
                activityAttachments.PutStringArrayListExtra ("Attachments", parameter);
                activityAttachments.PutStringArrayListExtra("UnsavedAttachments", unsavedAttachmentsShow);
                activityAttachments.PutExtra ("CanAddAttachment", true);
                activityAttachments.PutExtra ("ReadonlyMode", false);
                StartActivityForResult(activityAttachments, 0);
                OverridePendingTransition (Resource.Animation.pop_in, Resource.Animation.hold_still);
            };
            _attachmentsView.SetElement(0, 1, Resource.Drawable.video_attachment, AppResources.ButtonGeneric_videos);
            if (numVideo == 0)
            {
                _attachmentsView.SetImageNumber(0, 1, "+", btnVideo, Resource.Drawable.attachment_number_badge);
            }
            else
            {
                _attachmentsView.SetImageNumber(0, 1, numVideo.ToString(), btnVideo, Resource.Drawable.attachment_number_badge_full);
            }
            //audios
            int numAudio = _attachments.Count(a => a.ContentId == (int)ConstContent.Audios);
            var btnAudio = new ImageView(this);
            btnAudio.Click += (object sender, EventArgs arg) => {
                var parameter = new List<string>();                
                foreach(var att in _attachments.Where(a => (a.ContentId == (int)ConstContent.Audios) && !_deletedAttachmentIds.Contains(a.Id)))
                {
                    var attXml = SerDes.ObjectToXmlString(att);
                    parameter.Add(attXml);                    
                }
                var unsavedAttachmentsShow = new List<string>();
                foreach(var att in _pendingAttAudios)
                {
                    var attXml = SerDes.ObjectToXmlString(att);
                    unsavedAttachmentsShow.Add(attXml);
                }
                Intent activityAttachments = new Intent(this, typeof(ActivityAttachments));
                activityAttachments.PutStringArrayListExtra ("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityNewPath"));
                activityAttachments.PutExtra("PreviousPage", "ActivityNew");
                activityAttachments.PutExtra ("AttachmentsType", (int)ConstContent.Audios);
                activityAttachments.PutStringArrayListExtra ("Attachments", parameter);
                activityAttachments.PutStringArrayListExtra("UnsavedAttachments", unsavedAttachmentsShow);
                activityAttachments.PutExtra ("CanAddAttachment", true);
                activityAttachments.PutExtra ("ReadonlyMode", false);
                StartActivityForResult(activityAttachments, 0);
                OverridePendingTransition (Resource.Animation.pop_in, Resource.Animation.hold_still);
            };
            _attachmentsView.SetElement(0, 2, Resource.Drawable.voice_attachment, AppResources.ButtonGeneric_audios);
            if (numAudio == 0)
            {
                _attachmentsView.SetImageNumber(0, 2, "+", btnAudio, Resource.Drawable.attachment_number_badge);
            }
            else
            {
                _attachmentsView.SetImageNumber(0, 2, numAudio.ToString(), btnAudio, Resource.Drawable.attachment_number_badge_full);
            }
            //files
            int numFile = _attachments.Count(a => (a.ContentId != (int)ConstContent.Images) && (a.ContentId != (int)ConstContent.Audios) && (a.ContentId != (int)ConstContent.Videos));
			var btnFile = new ImageView(this);
            btnFile.Click += (object sender, EventArgs arg) => {
                var parameter = new List<string>();
                foreach (var att in _attachments.Where(a => (a.ContentId != (int)ConstContent.Images) && (a.ContentId != (int)ConstContent.Audios) && (a.ContentId != (int)ConstContent.Videos) && !_deletedAttachmentIds.Contains(a.Id)))
                {
                    var attXml = SerDes.ObjectToXmlString(att);
                    parameter.Add(attXml);
                }
                var unsavedAttachmentsShow = new List<string>();
                foreach(var att in _pendingAttFiles)
                {
                    var attXml = SerDes.ObjectToXmlString(att);
                    unsavedAttachmentsShow.Add(attXml);
                }
                Intent activityAttachments = new Intent(this, typeof(ActivityAttachments));
                activityAttachments.PutStringArrayListExtra ("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityNewPath"));
                activityAttachments.PutExtra("PreviousPage", "ActivityNew");
                activityAttachments.PutExtra ("AttachmentsType", (int)ConstContent.Files);
                activityAttachments.PutStringArrayListExtra ("Attachments", parameter);
                activityAttachments.PutStringArrayListExtra("UnsavedAttachments", unsavedAttachmentsShow);
                activityAttachments.PutExtra ("CanAddAttachment", true);
                activityAttachments.PutExtra ("ReadonlyMode", true);
                StartActivityForResult(activityAttachments, 0);
                OverridePendingTransition (Resource.Animation.pop_in, Resource.Animation.hold_still);
            };
            _attachmentsView.SetElement(0, 3, Resource.Drawable.file_attachment, AppResources.ButtonGeneric_files);
            if (numFile == 0)
            {
                _attachmentsView.SetImageNumber(0, 3, "+", btnFile, Resource.Drawable.attachment_number_badge);
            }
            else
            {
                _attachmentsView.SetImageNumber(0, 3, numFile.ToString(), btnFile, Resource.Drawable.attachment_number_badge_full);
            }
            _attachmentsView.SetSeparatorSize(2, 0);
            FindViewById<LinearLayout>(Resource.Id.main_container).AddView(_attachmentsView.View, containerLayoutParams);

			// Bottom buttons. A new activity gets Create, plus Create-and-execute unless in ticket
			// mode; an existing one gets Finish and Pause.
			var btns = new UGen_GroupButtons(this.ApplicationContext);
			btns.Init (FindViewById<LinearLayout> (Resource.Id.main_container), true);
			if (_activity == null)
			{
                if(_ticketMode)
                {
                    btns.SetNumberCols(1);
                }
                else
                {
                    btns.SetNumberCols(2);
                }
				var btnCreate = new Button (this);
                btnCreate.Text = AppResources.ButtonGeneric_create;
                btnCreate.Click += async (sender, args) => {
					// Only title, priority and a ride or category are required to create;
					// otherwise an alert names the missing fields and nothing is stored.
					if (CheckIfMandatoryFieldsArePopulated())
					{
                        var btnYes = new Button(this.ApplicationContext);
                        btnYes.Text = AppResources.ButtonGeneric_yes;
                        btnYes.Click += async (sender1, arg1) => {
                            // UILockManager.Execute runs the save while Activity_OnBusy shows a
                            // wait dialog; a false result means the insert failed and the page
                            // stays open.
                            if(await UILockManager.Execute(CreateAndSaveActivityNew()))
                            {
                                _activityStateChanged = true;
                                // A created ticket is confirmed in a dialog whose OK closes the
                                // page; a normal activity gets a toast and closes at once.
                                if(_ticketMode)
                                {
                                    var btnOk = new Button(this);
                                    btnOk.Text = AppResources.ButtonGeneric_ok;                                
                                    btnOk.Click += (object o, EventArgs e) => { Finish(); };
                                    new UAlertDialog(this, 
                                        AppResources.MenuActivity_path_new_ticket_activity, 
                                        AppResources.Msg_ActivityNew_ticket_created, 
                                        btnOk, 
                                        false);
                                }
                                else
                                {
                                    Toast.MakeText(ApplicationContext, AppResources.Msg_ActivityNew_activity_created, ToastLength.Short).Show();
                                    Finish();
                                }
                                // A sync of the new data starts only when storage reports a
                                // connection; otherwise the record stays local until a later sync.
                                if(DataBuffer.Storage.ConnectionPresent)
                                    AppServices.Sync.StartDbSync(DbSyncOptions.IgnoreHistory, 0);                                
                            }
                        };
                        var btnNo = new Button(this.ApplicationContext);
                        btnNo.Text = AppResources.ButtonGeneric_no;
                        var question = _ticketMode?AppResources.Msg_ActivityNew_create_activity_ticket_question:AppResources.Msg_ActivityNew_create_activity_question;
                        new UAlertDialog(this,
                            question,
                            btnYes,
                            btnNo,
                            false);
					}
					else
					{
                        var btnOk = new Button(this);
                        btnOk.Text = AppResources.ButtonGeneric_ok;
                        new UAlertDialog(this, 
							Resource.Drawable.mandatory, 
							AppResources.Msg_ActivityNew_create_alert_title, 
							AppResources.Msg_ActivityNew_create_alert_message, 
							btnOk, 
							false);
					}
				};
				if (!_ticketMode)
				{
					var btnCreateAndExec = new Button(this);
					btnCreateAndExec.Text = AppResources.ButtonGeneric_create_and_exec;
					// Creates the activity and stores it directly as Finished, using the same
					// required fields as Create.
					btnCreateAndExec.Click += async (sender1, arg1) => {
						if (CheckIfMandatoryFieldsArePopulated())						
						{
                            var btnYes = new Button(this.ApplicationContext);
                            btnYes.Text = AppResources.ButtonGeneric_yes;
                            btnYes.Click += async (sender, args) => {
                                if(await UILockManager.Execute(CreateAndExecuteActivityNew()))
                                {
                                    _activityStateChanged = true;
                                    Toast.MakeText(ApplicationContext, AppResources.Msg_ActivityNew_activity_created, ToastLength.Short).Show();
                                    Finish();
                                    if(DataBuffer.Storage.ConnectionPresent)
                                        AppServices.Sync.StartDbSync(DbSyncOptions.IgnoreHistory, 0);
                                }
                            };
                            var btnNo = new Button(this.ApplicationContext);
                            btnNo.Text = AppResources.ButtonGeneric_no;
                            new UAlertDialog(this,
                                AppResources.Msg_ActivityNew_create_and_execute_activity_question,
                                btnYes,
                                btnNo,
                                false);
						}
						else
						{
                            var btnOk= new Button(this);
                            btnOk.Text = AppResources.ButtonGeneric_ok;
							new UAlertDialog(this, 
								Resource.Drawable.mandatory, 
								AppResources.Msg_ActivityNew_create_alert_title, 
								AppResources.Msg_ActivityNew_create_alert_message, 
								btnOk, 
								false);
						}
					};
					btns.Set (btnCreate);
					btns.Set (btnCreateAndExec);
				}
				else
				{
					btns.Set (btnCreate);
				}
			}
			else
			{
                btns.SetNumberCols(2);
				var btnFinish = new Button (this);
				btnFinish.Text = AppResources.ButtonGeneric_finish;
				btnFinish.Click += (o, e) => {
					// Finishing needs every field, unlike pausing: besides the mandatory ones also
					// notes and a non-zero time spent.
					if (CheckIfAllFieldsArePopulated())
					{
                        var btnYes = new Button(this.ApplicationContext);
                        btnYes.Text = AppResources.ButtonGeneric_yes;
                        btnYes.Click += async (sender1, arg1) => {
							// The state is stored first, then the page returns to the caller with
							// ActivityChanged set to true.
							await UILockManager.Execute (SaveChangesAndSetActivityState (ActivityState.Finished));
                            _activityStateChanged = true;
							OnBack ();							
						};
                        var btnNo = new Button(this.ApplicationContext);
                        btnNo.Text = AppResources.ButtonGeneric_no;
                        new UAlertDialog(this,
                            AppResources.Msg_ActivityNew_finish_activity_question,
                            btnYes,
                            btnNo,
                            false);
                    }
					else
					{
                        var btnOk = new Button(this.ApplicationContext);
                        btnOk.Text = AppResources.ButtonGeneric_ok;
                        new UAlertDialog(this, 
							Resource.Drawable.mandatory, 
							AppResources.Msg_ActivityNew_finish_alert_title, 
							AppResources.Msg_ActivityNew_finish_alert_message, 
							btnOk, 
							false);
					}
				};
				var btnPause = new Button (this);
				btnPause.Text = AppResources.ButtonGeneric_pause;
				btnPause.Click += async (sender, args) => {
					// Pausing needs only the mandatory fields; after the save the page reports the
					// current list position and the stored change.
					if (CheckIfMandatoryFieldsArePopulated())
					{
                        var btnYes = new Button(this.ApplicationContext);
                        btnYes.Text = AppResources.ButtonGeneric_yes;
                        btnYes.Click += async (sender1, arg1) => {
							await UILockManager.Execute (SaveChangesAndSetActivityState (ActivityState.Paused));
                            _activityStateChanged = true;
                            var resultIntent = new Intent();
                            resultIntent.PutExtra("TransitionForNextPage", (int)Common.RRConstants.Transition.RightToLeft);
                            resultIntent.PutExtra("ActivityListPosition", _currentPosition);
                            resultIntent.PutExtra("ActivityChanged", _activityStateChanged);
                            SetResult(Result.Canceled, resultIntent);
                            Finish();
                        };
                        var btnNo = new Button(this.ApplicationContext);
                        btnNo.Text = AppResources.ButtonGeneric_no;
                        new UAlertDialog(this,
                            "Do you want to PAUSE the activity?",
                            btnYes,
                            btnNo,
                            false);
                    }
					else
					{
                        var btnOk = new Button(this.ApplicationContext);
                        btnOk.Text = AppResources.ButtonGeneric_ok;
                        new UAlertDialog(this, 
							Resource.Drawable.mandatory, 
							AppResources.Msg_ActivityNew_pause_alert_title, 
							AppResources.Msg_ActivityNew_pause_alert_message, 
							btnOk, 
							false);
					}
				};
				btns.Set (btnFinish);
				btns.Set (btnPause);
			}
		}

		/// <summary>
		/// Creates a ticket or a scheduled activity from the form. For a ticket, pending
		/// attachments are stored against the new local ticket id and true is returned. For an
		/// activity, the state is set to ToPerform through SaveChangesAndSetActivityState, which
		/// also stores the attachments. False means no ticket, activity or participation came back.
		/// </summary>
		private async Task<bool> CreateAndSaveActivityNew()
		{
			var userId = AppSettings.CurrentUser.UserId;
			var actDbRepoAsync = new ActivityDbRepoAsync (App.Storage.NewAsyncDbConnection (userId));
            var newParam = new CreateNewActivityParameter
            {
                    UserId = userId,
                    Description = _titleText.GetBody (),
                    CategoryRide = GetSelectedCategoryNode(),
                    PriorityId = (int)GetSelectedPriority (),
                    TypeId = (int)GetSelectedActivityType (),
                    Notes = _myNotesView.GetBody (),
                    ActivityState = ActivityState.ToPerform,
                    IsTicket = _ticketMode
            };
            // Tickets skip the participation step; their attachments go through the ticket insert
            // with ActivityId set to the local ticket id.
            if (_ticketMode)
            {
                //create ticket

                var newTicket = await actDbRepoAsync.InsertTicketFromApp(newParam);
                if (newTicket == null)
                {
                    return false;
                }

                // Deletions run before inserts, and every pending item gets ContentId from the
                // list that holds it and FileSize read from the file on disk, so a missing file
                // fails the save here.
                if (AreAttachmentsChanged)
                {
                    var attDbRepo = new AttachmentDbRepo(App.Storage.NewDbConnection(userId));
                    //Delete from the database
                    attDbRepo.DeleteAttachmentsFromApp(_deletedAttachmentIds);
                    //we don't save what's in _attachments, since it contains attachments also belonging to other partecipations
                    var pendingAttachments = new List<DB_Attachment>();
                    //images
                    foreach(var attImage in _pendingAttImages)
                    {
                        attImage.ContentId = (int)ConstContent.Images;
                        pendingAttachments.Add(attImage);
                    }
                    //videos
                    foreach(var attVideo in _pendingAttVideos)
                    {
                        attVideo.ContentId = (int)ConstContent.Videos;
                        pendingAttachments.Add(attVideo);
                    }
                    //audios
                    foreach(var attAudio in _pendingAttAudios)
                    {
                        attAudio.ContentId = (int)ConstContent.Audios;
                        pendingAttachments.Add(attAudio);
                    }
                    //files
                    foreach(var attFile in _pendingAttFiles)
                    {
                        attFile.ContentId = (int)ConstContent.Files;
                        pendingAttachments.Add(attFile);
                    }
                    foreach(var att in pendingAttachments)
                    {
                        att.ActivityId = newTicket.LocalTicketId;
                        att.FileSize = (new FileInfo(att.FullFilePath)).Length;
                    }
                    attDbRepo.InsertTicketAttachmentsFromApp(pendingAttachments, null);
                    // Lists are cleared only after the insert succeeds, then _attachments is
                    // reloaded so the badges count stored items.
                    _pendingAttImages.Clear();
                    _pendingAttVideos.Clear();
                    _pendingAttAudios.Clear();
                    _pendingAttFiles.Clear();
                    _deletedAttachmentIds.Clear();
                    _attachments = attDbRepo.GetActivityAttachments(newTicket.LocalTicketId.GetValueOrDefault());
                }
                return true;                
            }

            // The insert returns the activity with its participations; the user's own one must
            // exist for the state update that follows.
            _activity = await actDbRepoAsync.InsertScheduledActivityFromApp(newParam);           
            _partecipation = _activity.Partecipations.FirstOrDefault(p => p.User.UserId == userId);

            if (_activity != null && _partecipation != null)
			{					
				await SaveChangesAndSetActivityState (ActivityState.ToPerform);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same insert as CreateAndSaveActivityNew without a starting state, then marked Finished,
		/// which also stores any pending attachments. Returns false when no participation for the
		/// user comes back.
		/// </summary>
		private async Task<bool> CreateAndExecuteActivityNew()
		{
			var userId = AppSettings.CurrentUser.UserId;
            var actDbRepoAsync = new ActivityDbRepoAsync(App.Storage.NewAsyncDbConnection(userId));
            var newParam = new CreateNewActivityParameter
            {
                UserId = userId,
                Description = _titleText.GetBody(),
                CategoryRide = GetSelectedCategoryNode(),
                PriorityId = (int)GetSelectedPriority(),
                TypeId = (int)GetSelectedActivityType(),
                Notes = _myNotesView.GetBody(),
                IsTicket = _ticketMode
            };
            _activity = await actDbRepoAsync.InsertScheduledActivityFromApp(newParam);
			_partecipation = _activity.Partecipations.FirstOrDefault(p => p.User.UserId == userId);
			if (_activity != null && _partecipation != null)
			{
				await SaveChangesAndSetActivityState (ActivityState.Finished);					
				return true;
			}
			return false;
		}

		/// <summary>
		/// True when the activity fields differ from their baseline. For a new activity the
		/// baseline is an empty form, with a ride that came from the RideId extra counted as
		/// unchanged. For an existing one, title, ride, category, priority and type are compared
		/// with the stored values.
		/// </summary>
		private bool IsActivityChanged
		{
			get
			{
				var title = GetActivityTitle();
				var newPriority = GetSelectedPriority();
				var newType = GetSelectedActivityType();
				if (_activity == null)
				{
					return !(string.IsNullOrEmpty(title) && (_selectedRideId == null || Intent.HasExtra("RideId")) && _selectedCategoryId == null && newPriority == ActivityUrgency.None && newType == ActivityType.Undefined);
				}

				int? rideId = null;
				if (_activity.Ride != null)
				{
					rideId = _activity.Ride.RideId;
				}
				int? catId = null;
				if (_activity.Category != null)
				{
					catId = _activity.Category.CategoryId;
				}				
				// Ride and category are compared as nullable ints, so an activity with no ride
				// matches only when no ride is selected.
				return !(string.Equals(title, _activity.ActivityShortDescr) && _selectedRideId == rideId && _selectedCategoryId == catId &&
					(int)newPriority == _activity.UrgencyCode.UrgencyCodeId && newType == _activity.ActivityType);
			}
		}

		/// <summary>
		/// True when notes or time spent differ from the user's participation, or, when there is
		/// none yet, when either was filled in. Reads _selectTimeView, so it needs a loaded
		/// activity.
		/// </summary>
		private bool IsPartecipationChanged
		{
			get
			{
				var notes = _myNotesView.GetBody();
				var timeSpent = _selectTimeView.GetTime ();
				if (_partecipation == null)
				{
					return !string.IsNullOrEmpty (notes) || timeSpent.Hour > 0 || timeSpent.Minute > 0;
				}
				return !(string.Equals (notes, _partecipation.Note) && 
					_partecipation.Hour.GetValueOrDefault() == timeSpent.Hour && _partecipation.Minute.GetValueOrDefault() == timeSpent.Minute);
			}
		}

        /// <summary>
        /// Any pending addition or deletion counts as a change, even if it cancels out an earlier
        /// one.
        /// </summary>
        private bool AreAttachmentsChanged
        {
            get
            {
                return (_pendingAttImages.Count > 0 || _pendingAttVideos.Count > 0 || _pendingAttAudios.Count > 0 || _pendingAttFiles.Count > 0 || _deletedAttachmentIds.Count > 0);
            }
        }

		/// <summary>
		/// Gate used before leaving an existing activity: with no change the continuation runs at
		/// once; otherwise a Yes/No/Cancel dialog decides. Yes stores everything and continues, No
		/// discards pending attachments and continues, and Cancel has no handler, so the
		/// continuation never runs and the user stays.
		/// </summary>
		private void SaveChanges(Action continuation)
		{
			if (IsActivityChanged || IsPartecipationChanged || AreAttachmentsChanged)
			{
                var btnYes = new Button(this);
                btnYes.Text = AppResources.ButtonGeneric_yes;
				btnYes.Click += (sender, args) => {
					// save partecipation and activity
					var userId = AppSettings.CurrentUser.UserId;
					var conn = App.Storage.NewDbConnection (userId);
					var actDbRepo = new ActivityDbRepo (conn);
					// With no activity loaded, the form is inserted as a new activity; in ticket
					// mode this is refused with a toast and nothing, not even the continuation,
					// runs.
					if (_activity == null)
					{			
						// insert activity and partecipation
                        var newParam = new CreateNewActivityParameter
                        {
                            UserId = userId,
                            Description = GetActivityTitle(),
                            CategoryRide = GetSelectedCategoryNode(),
                            PriorityId = (int)GetSelectedPriority(),
                            TypeId = (int)GetSelectedActivityType(),
                            Notes = _myNotesView.GetBody(),
                            Time = _selectTimeView.GetTime(),
                            IsTicket = _ticketMode
                        };
                        if(_ticketMode)
                        {
                            Toast.MakeText(this, "Invalid operation", ToastLength.Long).Show();
                            return;
                        }
					    _activity = actDbRepo.InsertScheduledActivityFromApp(newParam);
						_partecipation = _activity.Partecipations.FirstOrDefault(p => p.User.UserId == userId);
                    }
					else
					{
						// An existing activity without the user's participation gets one first, so
						// the update below has a row to write into.
						if(_partecipation == null)
						{
							_partecipation = actDbRepo.InsertPartecipationFromApp (_activity, userId);
						}
						if(IsPartecipationChanged)
						{
							// update partecipation
							var notes = _myNotesView.GetBody();
							var timeSpent = _selectTimeView.GetTime ();
							_partecipation.Note = notes;
							_partecipation.Hour = timeSpent.Hour;
							_partecipation.Minute = timeSpent.Minute;
							actDbRepo.UpdatePartecipationFromApp (_partecipation);
						}
					}
					if (AreAttachmentsChanged)
					{
						var attDbRepo = new AttachmentDbRepo(conn);
						//Delete from the database
                        attDbRepo.DeleteAttachmentsFromApp(_deletedAttachmentIds);                        
                        //we don't save what's in _attachments, since it contains attachments also belonging to other partecipations
                        var pendingAttachments = new List<DB_Attachment>();
                        //images
                        foreach(var attImage in _pendingAttImages)
                        {
                            attImage.ContentId = (int)ConstContent.Images;
                            pendingAttachments.Add(attImage);
                        }
                        //videos
                        foreach(var attVideo in _pendingAttVideos)
                        {
                            attVideo.ContentId = (int)ConstContent.Videos;
                            pendingAttachments.Add(attVideo);
                        }
                        //audios
                        foreach(var attAudio in _pendingAttAudios)
                        {
                            attAudio.ContentId = (int)ConstContent.Audios;
                            pendingAttachments.Add(attAudio);
                        }
                        //files
                        foreach(var attFile in _pendingAttFiles)
                        {
                            attFile.ContentId = (int)ConstContent.Files;
                            pendingAttachments.Add(attFile);
                        }

                        foreach(var att in pendingAttachments)
                        {
                            // Attachments are tied to the scheduled activity id, which must exist
                            // by now from the insert above or the loaded activity.
                            att.ScheduledActivityId = (int)_activity.ScheduledActivityId;
                            att.FileSize = (new FileInfo(att.FullFilePath)).Length;
                        }
                        attDbRepo.InsertAttachmentsFromApp(pendingAttachments);                        
                        _pendingAttImages.Clear();
                        _pendingAttVideos.Clear();
                        _pendingAttAudios.Clear();
                        _pendingAttFiles.Clear();
                        _deletedAttachmentIds.Clear();
                        _attachments = attDbRepo.GetScheduledActivityAttachments((int)_activity.ScheduledActivityId);
                    }

					// Activity fields are written on every Yes, changed or not, after
					// participation and attachments, and only then does the continuation navigate
					// away.
					actDbRepo.UpdateScheduledActivityInfo (_activity.ScheduledActivityId, GetActivityTitle (), GetSelectedCategoryNode(), (int)GetSelectedPriority (), (int)GetSelectedActivityType ());
					continuation();
				};
                var btnNo = new Button(this);
                btnNo.Text = AppResources.ButtonGeneric_no;
                // Discarding removes the files of pending attachments from disk, since nothing
                // refers to them once the lists are cleared. Failed deletes are ignored so one bad
                // path cannot block leaving the page.
                btnNo.Click += (sender, args) => {
                    if(AreAttachmentsChanged)
                    {
                        foreach(var img in _pendingAttImages)
                        {
                            try
                            {
                                System.IO.File.Delete(img.FullFilePath);
                            }
                            catch
                            {
                                //ignored
                            }
                        }
                        _pendingAttImages.Clear();
                        foreach(var vid in _pendingAttVideos)
                        {
                            try
                            {
                                System.IO.File.Delete(vid.FullFilePath);
                            }
                            catch
                            {
                                //ignored
                            }
                        }
                        _pendingAttVideos.Clear();
                        foreach(var aud in _pendingAttAudios)
                        {
                            try
                            {
                                System.IO.File.Delete(aud.FullFilePath);
                            }
                            catch
                            {
                                //ignored
                            }
                        }
                        _pendingAttAudios.Clear();
                        foreach(var file in _pendingAttFiles)
                        {
                            try
                            {
                                System.IO.File.Delete(file.FullFilePath);
                            }
                            catch
                            {
                                //ignored
                            }
                        }
                        _pendingAttFiles.Clear();
                        // Dropping the deletion marks keeps the stored attachments.
                        _deletedAttachmentIds.Clear();
                    }
                    continuation();
                };
				// show dialog
                var btnCancel = new Button(this);
                btnCancel.Text = AppResources.ButtonGeneric_cancel;
                new UAlertDialog(this, 
                    Resource.Drawable.service_icon, 
					AppResources.Msg_Generic_changed_data, 
					AppResources.Msg_Generic_changed_data_request,
					btnYes, 
					btnNo,
					btnCancel,
                    false);
			}
			else
			{
				continuation();
			}		
		}

		/// <summary>
		/// Stores pending attachments and moves the activity to newState, creating the user's
		/// participation first when missing. Unlike SaveChanges, it does not write notes, time or
		/// activity fields. Needs _activity to be set.
		/// </summary>
		private async Task SaveChangesAndSetActivityState(ActivityState newState)
		{
			var userId = AppSettings.CurrentUser.UserId;
            var db = App.Storage.NewAsyncDbConnection(userId);
			var actDbRepo = new ActivityDbRepoAsync (db);
			if (_partecipation == null)
			{
				_partecipation = await actDbRepo.InsertPartecipationFromApp (_activity, userId);
			}
            
            if (_pendingAttImages.Count > 0 || _pendingAttVideos.Count > 0 || _pendingAttAudios.Count > 0 || _pendingAttFiles.Count > 0 || _deletedAttachmentIds.Count > 0)
            {
                var attDbRepo = new AttachmentDbRepoAsync(db);
                //Delete from the database
                await attDbRepo.DeleteAttachmentsFromApp(_deletedAttachmentIds);
                //we don't save what's in _attachments, since it contains attachments also belonging to other partecipations
                var pendingAttachments = new List<DB_Attachment>();
                //images
                foreach (var attImage in _pendingAttImages)
                {
                    attImage.ContentId = (int)ConstContent.Images;
                    pendingAttachments.Add(attImage);
                }
                //videos
                foreach (var attVideo in _pendingAttVideos)
                {
                    attVideo.ContentId = (int)ConstContent.Videos;
                    pendingAttachments.Add(attVideo);
                }
                //audios
                foreach (var attAudio in _pendingAttAudios)
                {
                    attAudio.ContentId = (int)ConstContent.Audios;
                    pendingAttachments.Add(attAudio);
                }
                //files
                foreach (var attFile in _pendingAttFiles)
                {
                    attFile.ContentId = (int)ConstContent.Files;
                    pendingAttachments.Add(attFile);
                }
                foreach (var att in pendingAttachments)
                {
                    att.ScheduledActivityId = (int)_activity.ScheduledActivityId;
                    att.FileSize = (new FileInfo(att.FullFilePath)).Length;
                }
                await attDbRepo.InsertAttachmentsFromApp(pendingAttachments, _activity);
                _pendingAttImages.Clear();
                _pendingAttVideos.Clear();
                _pendingAttAudios.Clear();
                _pendingAttFiles.Clear();
                _deletedAttachmentIds.Clear();
                _attachments = await attDbRepo.GetScheduledActivityAttachments(_activity);
            }

			// The current local state is passed through unchanged alongside the new state.
			await actDbRepo.UpdateScheduledActivityState (_activity, newState, _activity.LocalState, null);
		}

        /// <summary>
        /// Ticket version of the attachment save: pending items are tied to the given local ticket
        /// id, where null becomes 0, and are reloaded from that id afterwards.
        /// </summary>
        private async Task TicketAttachmentsSaveChanges(int? localTicketId)
        {
            var userId = AppSettings.CurrentUser.UserId;
            var db = App.Storage.NewAsyncDbConnection(userId);
            var actDbRepo = new ActivityDbRepoAsync(db);            

            if (_pendingAttImages.Count > 0 || _pendingAttVideos.Count > 0 || _pendingAttAudios.Count > 0 || _pendingAttFiles.Count > 0 || _deletedAttachmentIds.Count > 0)
            {
                var attDbRepo = new AttachmentDbRepoAsync(db);
                //Delete from the database
                await attDbRepo.DeleteAttachmentsFromApp(_deletedAttachmentIds);
                //we don't save what's in _attachments, since it contains attachments also belonging to other partecipations
                var pendingAttachments = new List<DB_Attachment>();
                //images
                foreach (var attImage in _pendingAttImages)
                {
                    attImage.ContentId = (int)ConstContent.Images;
                    pendingAttachments.Add(attImage);
                }
                //videos
                foreach (var attVideo in _pendingAttVideos)
                {
                    attVideo.ContentId = (int)ConstContent.Videos;
                    pendingAttachments.Add(attVideo);
                }
                //audios
                foreach (var attAudio in _pendingAttAudios)
                {
                    attAudio.ContentId = (int)ConstContent.Audios;
                    pendingAttachments.Add(attAudio);
                }
                //files
                foreach (var attFile in _pendingAttFiles)
                {
                    attFile.ContentId = (int)ConstContent.Files;
                    pendingAttachments.Add(attFile);
                }
                foreach (var att in pendingAttachments)
                {
                    att.ActivityId = localTicketId.GetValueOrDefault();
                    att.FileSize = (new FileInfo(att.FullFilePath)).Length;
                }
                await attDbRepo.InsertTicketAttachmentsFromApp(pendingAttachments, localTicketId);
                _pendingAttImages.Clear();
                _pendingAttVideos.Clear();
                _pendingAttAudios.Clear();
                _pendingAttFiles.Clear();
                _deletedAttachmentIds.Clear();
                _attachments = await attDbRepo.GetActivityAttachments(localTicketId.GetValueOrDefault());
            }
        }

        /// <summary>
        /// The title comes from whichever title row OnCreate created: the read-only view for an
        /// existing activity, the editable text otherwise.
        /// </summary>
        private string GetActivityTitle()
		{
			if (_titleText == null)
			{
				return _titleView.GetBody (0, 0);
			}
			return _titleText.GetBody ();
		}
		
		/// <summary>
		/// Packs the current subject choice; either id, or both, may be null.
		/// </summary>
		private CategoryNode GetSelectedCategoryNode()
		{
			return new CategoryNode (){ RideId = _selectedRideId, CategoryId = _selectedCategoryId };
		}
		
		/// <summary>
		/// Each cell gives a nullable bool: null for all three means nothing set, giving None.
		/// Otherwise the first ticked cell in the order high, medium, low decides. Example: medium
		/// ticked returns Urgent.
		/// </summary>
		private ActivityUrgency GetSelectedPriority()
		{
			var veryHigh = _priorityView.GetChechBox(0, 0);
			var medium = _priorityView.GetChechBox(0, 1);
			var low = _priorityView.GetChechBox(0, 2);
			if (veryHigh == null && medium == null && low == null)
			{
				return ActivityUrgency.None;
			}
			else if (veryHigh != null && veryHigh.Value)
			{
				return ActivityUrgency.VeryUrgent;
			}
			else if (medium != null && medium.Value)
			{
				return ActivityUrgency.Urgent;
			}
			else if (low != null && low.Value)
			{
				return ActivityUrgency.NotUrgent;
			}
			return ActivityUrgency.None;
		}
		
		/// <summary>
		/// Follows the three form modes. A plain new activity reads the four type cells in table
		/// order, and Generic is the result when no cell has a value. A RideId page is always
		/// Assistance, and an existing activity keeps its stored type.
		/// </summary>
		private ActivityType GetSelectedActivityType()
		{
			if (_activity == null && !Intent.HasExtra("RideId"))
			{
				var maintenance = _typeView.GetChechBox(0, 0);
				var assistance = _typeView.GetChechBox(0, 1);
				var inspection = _typeView.GetChechBox(0, 2);
                var generic = _typeView.GetChechBox(0, 3);
                if (assistance == null && maintenance == null && inspection == null && generic == null)
				{
					return ActivityType.Generic;
				}
				if (maintenance != null)
				{
					return ActivityType.CheckAndMaintenance;
				}
				if (assistance != null)
				{
					return ActivityType.Assistance;
				}
				if (inspection != null)
				{
					return ActivityType.Inspection;
				}
                return ActivityType.Generic;
            }
            else if(_activity == null && Intent.HasExtra("RideId"))
			{
				return ActivityType.Assistance;
			}
			else if (_activity != null)
			{
				return _activity.ActivityType;
			}
			return ActivityType.Generic;
		}

		/// <summary>
		/// Full check used by Finish: the mandatory fields plus a type, non-empty notes and a
		/// non-zero time, so 0:00 fails but 0:15 passes.
		/// </summary>
		private bool CheckIfAllFieldsArePopulated()
		{
			return !string.IsNullOrEmpty (GetActivityTitle ()) && GetSelectedPriority() != ActivityUrgency.None && (_selectedRideId != null || _selectedCategoryId != null) && GetSelectedActivityType () != ActivityType.Undefined && !string.IsNullOrEmpty (_myNotesView.GetBody ()) && (_selectTimeView.GetTime().Hour > 0 || _selectTimeView.GetTime().Minute > 0);
		}

		/// <summary>
		/// Minimum for create and pause: a title, a priority, and a ride or category.
		/// </summary>
		private bool CheckIfMandatoryFieldsArePopulated()
		{
			return !string.IsNullOrEmpty (GetActivityTitle ()) && GetSelectedPriority() != ActivityUrgency.None && (_selectedRideId != null || _selectedCategoryId != null);
		}

		/// <summary>
		/// Takes results from child pages, identified by the ReturnedPage extra; only Result.Ok
		/// results change state. The transition and MainMenu handling below run for any result that
		/// carries data.
		/// </summary>
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);			
			if( (resultCode == Result.Ok) && (data.HasExtra("ReturnedPage")))
			{
				if(string.Equals(data.GetStringExtra("ReturnedPage"), "SelectSubject", StringComparison.InvariantCultureIgnoreCase))
				{
					var selectedRideIds = data.GetIntArrayExtra("SelectSubject_SelectedRideIds");
					// An empty returned array clears the choice, so the subject can also be
					// removed this way.
					if (selectedRideIds.Length > 0)
					{
						_selectedRideId = selectedRideIds [0];
					}
					else
					{
						_selectedRideId = null;
					}
                    var selectedCategoryIds = data.GetIntArrayExtra("SelectSubject_SelectedCategoryIds");
                    if (selectedCategoryIds.Length > 0)
                    {
                        _selectedCategoryId = selectedCategoryIds[0];
                    }
                    else
                    {
                        _selectedCategoryId = null;
                    }
                    var selectedDescriptions = data.GetStringArrayListExtra("SelectSubject_SelectedDescriptions");
					if (selectedDescriptions.Count > 0)
					{
						_selectSubjectView.SetBody (selectedDescriptions [0], null);
					}
					else
					{
						_selectSubjectView.SetBody (string.Empty, null);
					}
				}
				else if(string.Equals(data.GetStringExtra("ReturnedPage"), "EditTextPage", StringComparison.InvariantCultureIgnoreCase))
		        {
			        var notes = data.GetStringExtra("EditTextPage_EditNotes");
                    _myNotesView.Set(AppResources.ActivitiesExecute_add_notes, AppResources.ActivitiesExecute_notes_wmk, notes);
                }
                else if (string.Equals(data.GetStringExtra("ReturnedPage"), "ActivityAttachments", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The attachments page returns the complete unsaved list for one type, so it
                    // replaces that pending list instead of adding to it. An unknown or missing
                    // type, where the default is -1, falls through to files.
                    if (data.HasExtra("UnsavedAttachments"))
                    {
                        var newAttachments = new List<DB_Attachment>();
                        foreach(var attXml in data.GetStringArrayListExtra("UnsavedAttachments"))
                        {
                            SerDes.XmlEncoding xmlEncoding;
                            var att = SerDes.XmlStringToObject<DB_Attachment>(attXml, out xmlEncoding);                            
                            newAttachments.Add(att);
                        }
                        var attachmentsType = data.GetIntExtra ("AttachmentsType", -1);
                        switch ((ConstContent)attachmentsType)
                        {
                            case ConstContent.Images:
                                _pendingAttImages.Clear();
                                _pendingAttImages = newAttachments;
                                break;
                            case ConstContent.Audios:
                                _pendingAttAudios.Clear();
                                _pendingAttAudios = newAttachments;
                                break;
                            case ConstContent.Videos:
                                _pendingAttVideos.Clear();
                                _pendingAttVideos = newAttachments;
                                break;
                            default:
                                _pendingAttFiles.Clear();
                                _pendingAttFiles = newAttachments;
                                break;
                        }
                    }
                    // Deleted ids are merged into the marks without duplicates; they are stored
                    // only on a save.
                    if(data.HasExtra("DeletedAttachments"))
                    {                        
                        foreach(var id in data.GetIntArrayExtra("DeletedAttachments"))
                        {
                            if(!_deletedAttachmentIds.Contains(id))
                            {
                                _deletedAttachmentIds.Add(id);
                            }
                        }
                    }
                    // Badges now count stored items not marked deleted plus pending ones. Example:
                    // 3 stored images, 1 deleted, 2 pending show "4"; 0 shows "+".
                    int numImg = _attachments.Count(a => a.ContentId == (int)ConstContent.Images && !_deletedAttachmentIds.Contains(a.Id)) + _pendingAttImages.Count;
                    if (numImg == 0)
                    {
                        _attachmentsView.SetImageNumber(0, 0, "+", Resource.Drawable.attachment_number_badge);
                    }
                    else
                    {                        
                        _attachmentsView.SetImageNumber(0, 0, numImg.ToString(), Resource.Drawable.attachment_number_badge_full);
                    }                    
                    int numVideo = _attachments.Count(a => a.ContentId == (int)ConstContent.Videos && !_deletedAttachmentIds.Contains(a.Id)) + _pendingAttVideos.Count;
                    if (numVideo == 0)
                    {
                        _attachmentsView.SetImageNumber(0, 1, "+", Resource.Drawable.attachment_number_badge);
                    }
                    else
                    {
                        _attachmentsView.SetImageNumber(0, 1, numVideo.ToString(), Resource.Drawable.attachment_number_badge_full);
                    }
                    int numAudio = _attachments.Count(a => a.ContentId == (int)ConstContent.Audios && !_deletedAttachmentIds.Contains(a.Id)) + _pendingAttAudios.Count;
                    if (numAudio == 0)
                    {
                        _attachmentsView.SetImageNumber(0, 2, "+", Resource.Drawable.attachment_number_badge);
                    }
                    else
                    {
                        _attachmentsView.SetImageNumber(0, 2, numAudio.ToString(), Resource.Drawable.attachment_number_badge_full);
                    }
                    int numFile = _attachments.Count(a => (a.ContentId != (int)ConstContent.Images) && (a.ContentId != (int)ConstContent.Videos) && (a.ContentId != (int)ConstContent.Audios) && !_deletedAttachmentIds.Contains(a.Id)) + _pendingAttFiles.Count;
                    if (numFile == 0)
                    {
                        _attachmentsView.SetImageNumber(0, 3, "+", Resource.Drawable.attachment_number_badge);
                    }
                    else
                    {
                        _attachmentsView.SetImageNumber(0, 3, numFile.ToString(), Resource.Drawable.attachment_number_badge_full);
                    }
                }
            }
			
            if(data != null)
			{
				// Plays the exit animation the child asked for; 0 or any other value leaves the
				// default.
				var transition = (RRConstants.Transition)data.GetIntExtra("Transition", 0);
				if (transition == RRConstants.Transition.LeftToRight)
				{
					OverridePendingTransition (Resource.Animation.stay, Resource.Animation.slide_out_right);
				}
				else if (transition == RRConstants.Transition.RightToLeft)
				{
					OverridePendingTransition (Resource.Animation.stay, Resource.Animation.slide_out_left);
				}
				// A child that jumped to the main menu makes this page close as well, passing
				// "MainMenu" on so each page below does the same.
				if (string.Equals(data.GetStringExtra("PreviousPage"), "MainMenu", StringComparison.InvariantCultureIgnoreCase))
				{
					OnBack ("MainMenu");
				}
			}
		}

		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
            // Back on an existing activity goes through the save prompt first; a new, unsaved form
            // closes without asking. The key is reported as handled either way.
            if (keyCode == Keycode.Back)
            {
                if(_activity != null)
                    SaveChanges(() => { OnBack(null); });
                else
                    Finish();
            }
            else
            {
				return base.OnKeyDown (keyCode, e);
			}
			return true;
		}

		/// <summary>
		/// The gesture detector sees every touch before the child views, so swipes work anywhere on
		/// the form; a recognized fling is not passed on.
		/// </summary>
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if(_gestureDetector != null && _gestureDetector.OnTouchEvent(e))
			{
				return true;
			}
			return base.DispatchTouchEvent(e);
		}

		/// <summary>
		/// Consuming every touch that reaches the page keeps it from going further.
		/// </summary>
		public override bool OnTouchEvent(MotionEvent e)
		{
			//restrict touch events from layers below and prevent freezing UI			
			return true;
		}

		#region IOnGestureListener implementation

		/// <summary>
		/// These interface members always report the event as handled, but the detector built in
		/// OnCreate uses SwipeListener, so they take no part in swipe navigation.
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

		#endregion
        /// <summary>
        /// Follows the UI lock: a wait dialog shows while busy. When the lock is released the
        /// dialog hides, and any error message is logged and shown as a long toast; a failure while
        /// logging is ignored so the toast still appears.
        /// </summary>
        public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsBusy")
            {
                if (UILockManager.IsBusy)
                {
                    PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.Msg_Generic_please_wait, false);
                }
                else
                {
                    PresentationManager.HideWaitDialog();
                    var error = UILockManager.ErrorMessage;
                    if (!string.IsNullOrEmpty(error))
                    {
                        try { Logger.Logger.Default.Log("Activity pending - UILocker Error Message " + error, new Exception(error)); }
                        catch (Exception) { }
                        Toast.MakeText(this, error, ToastLength.Long).Show();
                    }
                }
            }
        }
    }
}
