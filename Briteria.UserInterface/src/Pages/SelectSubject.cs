/*
 * Lets the user check subjects from a list and returns the choice to the calling page. The list is
 * either the user's category tree, flattened depth-first from the database, or, when opened from
 * MessageNew, users passed in the intent as groups of five strings. Items can be pre-checked from
 * intent extras. Min and max limits, clamped to the list size, are enforced on save. A search
 * button filters which rows are visible, a tap toggles one row, and a long press checks or clears
 * all rows. _countChecked is shared by the preselection, tap, long-press and save code and must
 * match the checked boxes. Save returns ids, positions and descriptions with Result.Ok; cancel
 * goes through OnBack with Result.Canceled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Briteria.Common;
using Briteria.Storage.Repositories;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using SQLite;

using rideProtocol = rides.protocol;
using LinearLayout = Android.Widget.LinearLayout;

namespace Briteria.UserInterface.Pages
{
    /// <summary>
    /// Its OnTouch hides the soft keyboard when any view other than an EditText is touched.
    /// </summary>
    [Activity(Label = "Select Subject Of New Activity", Theme = "@style/Theme.NoTitle", Icon = "@drawable/BriteriaLogo_ind")]
    internal class SelectSubject : UActivity, View.IOnTouchListener
    {
        private UGen_Search _searchLayoutView;
        private LinearLayout _subjectGroupView;
        /// <summary>
        /// One row per entry in the local items list, in the same order, so an index i refers to
        /// the same subject in both.
        /// </summary>
        private List<UGen_ListItemButton> _itemViews;
        /// <summary>
        /// Number of checked rows, including rows hidden by the search filter. It is compared with
        /// the limits when saving.
        /// </summary>
        private int _countChecked;
        private int _minSelectedChecked;
        private int _maxSelectedChecked;
        /// <summary>
        /// True when the PreviousPage extra equals "MessageNew", ignoring case. It selects the item
        /// source and the result intent's target.
        /// </summary>
        private bool _fromMessageNewPage;



        /// <returns>The minimum number of subjects to be selected</returns>
        /// <remarks>Limits the value between zero and the number of items minus one</remarks>
        public int MinSelectedChecked {
            get { return _minSelectedChecked; }
            // Reads _itemViews.Count, so it can only be set after the rows exist. For example,
            // with 5 rows, -1 becomes 0 and 7 becomes 4.
            set {
                if (value < 0)
                    _minSelectedChecked = 0;
                else if (value > _itemViews.Count - 1)
                    _minSelectedChecked = _itemViews.Count - 1;
                else
                    _minSelectedChecked = value;
            }
        }

        /// <returns>The maximum number of subjects to be selected</returns>
        /// <remarks>Zero means all items; limits the value between the minimum and the total number of items</remarks>
        public int MaxSelectedChecked
        {
            get { return _maxSelectedChecked; }
            set
            {
                // Depends on MinSelectedChecked, so the minimum must be set first. With 5 rows and
                // a minimum of 2: 0 gives 5, 1 gives 2, 9 gives 5 and 3 stays 3.
                if (value == 0)
                    _maxSelectedChecked = _itemViews.Count;
                else if (value < MinSelectedChecked)
                    _maxSelectedChecked = MinSelectedChecked;
                else if (value > _itemViews.Count)
                    _maxSelectedChecked = _itemViews.Count;
                else
                    _maxSelectedChecked = value;
            }
        }

        /// <returns>true if only one item can be selected</returns>
        public bool MutualExclusionChecked { get { return MinSelectedChecked == MaxSelectedChecked && MinSelectedChecked == 1; } }
        /// <summary>
        /// Uses an exact type check, so only views whose runtime type is EditText itself keep the
        /// keyboard. Every other touch hides it and is reported as consumed.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            if (v.GetType() != typeof(EditText))
            {
                ((InputMethodManager)GetSystemService(InputMethodService)).HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
                return true;
            }
            return false;
        }



        protected override int TopLayoutResourceId()
        {
            return Resource.Id.selectSubject_body;
        }

        /// <summary>
        /// Hands the caller the PreviousPage given as the argument, or else the one this page was
        /// opened with, plus a left-to-right transition, under Result.Canceled.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            var intent = new Intent();
            intent.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
            intent.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);

            SetResult(Result.Canceled, intent);
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }



        protected override void OnCreate(Bundle bundle)
        {
            (Application as UnhandledExceptionApplication).CurrentActivity = this;
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.SelectSubject);
            // The SelectSubject_Path string list is passed to Init.
            Init(Intent.GetStringArrayListExtra("SelectSubject_Path").ToList());
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = ScreenOrientation.Portrait;


            string previousPage = Intent.GetStringExtra("PreviousPage");
            _fromMessageNewPage = string.Equals(previousPage, nameof(MessageNew), StringComparison.InvariantCultureIgnoreCase);

            var listLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

            _subjectGroupView = FindViewById<LinearLayout>(Resource.Id.selectSubject_group);

            // Seach bar
            _searchLayoutView = new UGen_Search(this);
            _searchLayoutView.Init(FindViewById<LinearLayout>(Resource.Id.selectSubject_searchGroup), true);
            _searchLayoutView.SetText(AppResources.ButtonGeneric_select, string.Empty);
            var searchButton = new ImageButton(this);
            _searchLayoutView.SetButton(searchButton);
            // Rebuilds the visible rows. An empty filter restores all of them; otherwise it keeps
            // rows whose body text contains the filter, ignoring case. Hidden rows stay in
            // _itemViews, so their checks are still counted and returned.
            searchButton.Click += (sender, arg) =>
            {
                _subjectGroupView.RemoveAllViews();
                var filter = _searchLayoutView.GetText();
                if (string.IsNullOrEmpty(filter))
                {
                    foreach (UGen_ListItemButton item in _itemViews)
                        _subjectGroupView.AddView(item.View, listLayoutParams);
                }
                else
                {
                    foreach (UGen_ListItemButton item in _itemViews)
                    {
                        if ((item.GetBody() ?? string.Empty).ToLower().Contains(filter.ToLower()))
                            _subjectGroupView.AddView(item.View, listLayoutParams);
                    }
                }
            };



            _countChecked = 0;
            var items = new ArrayList();
            if (!_fromMessageNewPage)
            {
                // The connection is closed as soon as the category tree has been read.
                var dbConn = App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId);
                var categoryNode = new UtilDbRepo(dbConn).GetCategoryTree();
                dbConn.Close();
                // Each top-level node is followed by all its descendants, which gives pre-order,
                // e.g. A, A1, A1a, A2, B.
                foreach (rideProtocol.CategoryNode item in categoryNode.ChildNodes)
                {
                    items.Add(item);
                    InitItemArray(items, item);
                }
            }
            else
            {
                // User mode hides the ListView; rows are placed in the selectSubject_group layout
                // in both modes.
                FindViewById<ListView>(Resource.Id.selectSubject_list).Visibility = ViewStates.Gone;
                var subjects = Intent.GetStringArrayListExtra("SelectSubject_Subjects");
                // Each user takes five consecutive strings: id, photo attachment id, user name,
                // first name and last name. An incomplete trailing group is skipped, so 12 strings
                // give 2 users.
                for (int i = 0; i + 4 < subjects.Count; i += 5)
                {
                    var userId = int.Parse(subjects[i + 0]);
                    var photoAttId = int.Parse(subjects[i + 1]);
                    var userName = subjects[i + 2];
                    var firstName = subjects[i + 3];
                    var lastName = subjects[i + 4];

                    items.Add(new UserForUI(userId, photoAttId, userName, firstName, lastName));
                }
            }


            // Absent extras become empty collections, so nothing is pre-checked.
            var preselectedPositions = Intent.GetIntegerArrayListExtra("SelectSubject_SelectedPositions") ?? new List<Java.Lang.Integer>();
            var preselectedRideIds = Intent.GetIntArrayExtra("SelectSubject_SelectedRideIds") ?? new int[0];
            var preselectedCategoryIds = Intent.GetIntArrayExtra("SelectSubject_SelectedCategoryIds") ?? new int[0];


            _itemViews = new List<UGen_ListItemButton>();
            for (int i = 0; i < items.Count; i++)
            {
                // Copies the loop index so that each row's handlers capture their own position.
                var n = i;
                var item = items[i];

                var view = new UGen_ListItemButton(this);
                view.Init(_subjectGroupView, false);
                view.SetTextStyleBody(Resource.Style.TextView_16_Ellipsize);
                if (item is rideProtocol.CategoryNode)
                {
                    var node = (rideProtocol.CategoryNode)item;
                    // Indents by two spaces per tree level, e.g. level 2 gives four leading
                    // spaces.
                    var body = $"{string.Empty.PadLeft(node.Level * 2)}{node.Description}";
                    view.SetBody(body);

                    // Nodes with a ride id are shown in red.
                    if (node.RideId.HasValue)
                        view.SetTextColor(Android.Graphics.Color.Red);
                }
                else
                {
                    var node = (UserForUI)item;
                    var body = $"{node.UserName}: {node.FirstName} {node.LastName}";
                    view.SetBody(body);
                }



                view.ShowCheckBox_RR(true);
                if (item is rideProtocol.CategoryNode)
                {
                    var node = (rideProtocol.CategoryNode)item;
                    // Category rows are pre-checked by ride id or category id; user rows are
                    // pre-checked by their position in the list.
                    if (node.RideId.HasValue && preselectedRideIds.Contains(node.RideId.Value) ||
                        node.CategoryId.HasValue && preselectedCategoryIds.Contains(node.CategoryId.Value))
                    {
                        view.SetCheckBox_RR(true);
                        _countChecked++;
                    }
                }
                else
                {
                    // The index is boxed to a Java Integer to match the element type of the
                    // extra's list.
                    if (preselectedPositions.Any() && preselectedPositions.Contains((Java.Lang.Integer)(Java.Lang.Object)i))
                    {
                        view.SetCheckBox_RR(true);
                        _countChecked++;
                    }
                }
                view.ShowBorder(false);


                var check = view.View.FindViewById<CheckBox>(Resource.Id.UGen_ListItemButton_Check);
                // The checkbox ignores taps, so every toggle goes through the row's click handler,
                // which also updates _countChecked.
                check.Clickable = false;
                check.SetButtonDrawable(Resource.Drawable.CustomCheckbox);
                view.View.FindViewById<CheckBox>(Resource.Id.UGen_ListItemButton_Check2).SetButtonDrawable(Resource.Drawable.CustomCheckbox);

                _itemViews.Add(view);
                var layout = view.View.FindViewById<LinearLayout>(Resource.Id.UGen_ListItemButton_FrameLayout);
                layout.Clickable = true;
                layout.Click += (sender, arg) =>
                {
                    // When exactly one item is allowed, a tap checks this row, unchecks all others
                    // and sets the count to 1.
                    if (MutualExclusionChecked)
                    {
                        _itemViews[n].SetCheckBox_RR(true);
                        for (int j = 0; j < _itemViews.Count; j++)
                        {
                            if (j != n) _itemViews[j].SetCheckBox_RR(false);
                            _countChecked = 1;
                        }
                    }
                    else
                    {
                        // Otherwise the tap flips the row, and the count moves by one in the
                        // matching direction.
                        _itemViews[n].SetCheckBox_RR(!_itemViews[n].GetCheckBox_RR());
                        if (_itemViews[n].GetCheckBox_RR())
                            _countChecked++;
                        else
                            _countChecked--;
                    }
                };
                _subjectGroupView.AddView(view.View, listLayoutParams);
                // Long press alternates between checking and clearing every row, starting with
                // checking all since _selectAll starts true. The count is then recomputed from the
                // actual box states.
                layout.LongClick += (o, e) =>
                {
                    _countChecked = 0;
                    for (var j = 0; j < _itemViews.Count; j++)
                    {
                        if (_selectAll)
                            _itemViews[j].SetCheckBox_RR(true);
                        else
                            _itemViews[j].SetCheckBox_RR(false);
                        if (_itemViews[j].GetCheckBox_RR())
                            _countChecked++;
                    }
                    _selectAll = !_selectAll;
                };
            }
            // Both default to 0, which gives a minimum of none and a maximum of every row. The
            // minimum is set first because the maximum setter clamps to it.
            MinSelectedChecked = Intent.GetIntExtra("SelectSubject_MinSelectedItems", 0);
            MaxSelectedChecked = Intent.GetIntExtra("SelectSubject_MaxSelectedItems", 0);



            // Buttons
            var buttonGroup = new UGen_GroupButtons(ApplicationContext);
            buttonGroup.Init(FindViewById<LinearLayout>(Resource.Id.selectSubject_buttonGroup), true);
            buttonGroup.SetNumberCols(2);

            var okButton = new Button(this);
            okButton.Text = AppResources.ButtonGeneric_save;
            okButton.Click += (sender, arg) =>
            {
                // Plausi
                if (_countChecked < MinSelectedChecked)
                {
                    // The message is pluralized when the minimum is above 1.
                    var message = string.Format("Select at least {0} element", MinSelectedChecked);
                    if (MinSelectedChecked > 1) message += "s";
                    Toast.MakeText(this, message, ToastLength.Long).Show();
                    return;
                }
                if (_countChecked > MaxSelectedChecked)
                {
                    var message = string.Format("Select no more than {0} elements", MaxSelectedChecked);
                    Toast.MakeText(this, message, ToastLength.Long).Show();
                    return;
                }

                // Save
                var selectedUserIds = new List<int>();
                var selectedRideIds = new List<int>();
                var selectedCategoryIds = new List<int>();
                var selectedPostions = new List<int>();
                var selectedDescriptions = new List<string>();
                // The target class only labels the result intent; it is returned through SetResult
                // and not started.
                Intent intent = _fromMessageNewPage ?
                    new Intent(this, typeof(MessageNew)) :
                    new Intent(this, typeof(ActivitiesPending));
                for (int i = 0; i < _itemViews.Count; i++)
                {
                    if (_itemViews[i].GetCheckBox_RR())
                    {
                        var item = items[i];
                        // A category row returns its ride id if it has one, otherwise its category
                        // id (0 if missing). Its description is the trimmed body, so the level
                        // indentation is removed.
                        if (item is rideProtocol.CategoryNode)
                        {
                            var node = (rideProtocol.CategoryNode)item;
                            selectedDescriptions.Add(_itemViews[i].GetBody().Trim());
                            selectedPostions.Add(i);
                            if (node.RideId.HasValue)
                                selectedRideIds.Add(node.RideId.Value);
                            else
                                selectedCategoryIds.Add(node.CategoryId.GetValueOrDefault());
                        }
                        else
                        {
                            // A user row returns its user id and user name.
                            var node = (UserForUI)item;
                            selectedDescriptions.Add(node.UserName);
                            selectedPostions.Add(i);
                            selectedUserIds.Add(node.UserId);
                        }
                    }
                }
                // Integer lists are boxed to Java Integer for the ArrayList extras; ride and
                // category ids go as plain int arrays.
                intent.PutIntegerArrayListExtra("SelectSubject_SelectedIds", selectedUserIds.Select(i => (Java.Lang.Integer)(Java.Lang.Object)i).ToList());
                intent.PutExtra("SelectSubject_SelectedRideIds", selectedRideIds.ToArray());
                intent.PutExtra("SelectSubject_SelectedCategoryIds", selectedCategoryIds.ToArray());
                intent.PutIntegerArrayListExtra("SelectSubject_SelectedPositions", selectedPostions.Select(i => (Java.Lang.Integer)(Java.Lang.Object)i).ToList());
                intent.PutStringArrayListExtra("SelectSubject_SelectedDescriptions", selectedDescriptions);  // RideName, CategoryName or UserName
                intent.PutExtra("ReturnedPage", nameof(SelectSubject));
                // PreviousPage is added only for the category flow; results sent back to
                // MessageNew omit it.
                if (!_fromMessageNewPage)
                    intent.PutExtra("PreviousPage", nameof(SelectSubject));
                intent.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);
                SetResult(Result.Ok, intent);
                Finish();
            };
            buttonGroup.Set(okButton);

            var cancelButton = new Button(this);
            cancelButton.Text = AppResources.ButtonGeneric_cancel;
            cancelButton.Click += (sender, arg) =>
            {
                // Cancel uses the system back path instead of building a result here.
                OnBackPressed();
            };
            buttonGroup.Set(cancelButton);
        }

        /// <summary>
        /// Direction of the next long press: true means check all, false means clear all.
        /// </summary>
        private bool _selectAll = true;

        /// <summary>
        /// Applies the transition carried by a returned intent. If the child page reports
        /// PreviousPage MainMenu, this page also closes and passes MainMenu on to its own caller.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);

                if (string.Equals(data.GetStringExtra("PreviousPage"), nameof(MainMenu), StringComparison.InvariantCultureIgnoreCase))
                {
                    Intent.PutExtra("PreviousPage", nameof(MainMenu));
                    OnBack(nameof(MainMenu));
                }
            }

            
        }

        /// <summary>
        /// Appends every descendant of node depth-first, each child directly before its own
        /// subtree.
        /// </summary>
        private void InitItemArray(ArrayList items, rideProtocol.CategoryNode node)
        {
            foreach (rideProtocol.CategoryNode child in node.ChildNodes)
            {
                items.Add(child);
                InitItemArray(items, child);
            }
        }
    }

    

    /// <summary>
    /// Orders CategoryNode objects by Description with the current culture's string comparison. A
    /// non-node argument becomes null and sorts before any node; two non-nodes, or the same object
    /// twice, compare equal.
    /// </summary>
    public class RideCategoryComparer : IComparer
    {
        public int Compare(object a, object b)
        {
            var ca = a as rideProtocol.CategoryNode;
            var cb = b as rideProtocol.CategoryNode;

            if (ca == cb) return 0;
            if (ca == null) return -1;
            if (cb == null) return 1;

            return string.Compare(ca.Description, cb.Description);
        }
    }
}
