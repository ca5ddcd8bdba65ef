/*
 * Lets the user pick categories and rides from a category tree read from the current user's local
 * SQLite database, then returns the chosen ids and descriptions to the calling activity. OnCreate
 * reads the selection limits and preselected ids from the launching intent, flattens the tree
 * depth-first through the filtering GetCategoryNode, and hands the list to the nested
 * CategoryNodeAdapter, which owns the checked-id lists. The search button rebuilds the flattened
 * list with a text filter and swaps it into the adapter, clearing the selection. Save checks the
 * selected count against the min/max limits before setting an Ok result, while back returns
 * Canceled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Graphics;
using Android.Content.PM;

using App = Briteria.Common.App;
using Briteria.UserInterface.Utils;
using Briteria.UserInterface.UserControls;
using Briteria.Storage;
using Briteria.UIEntities.Entities;
using Briteria.Logger;
using Briteria.Common;
using rides.protocol;
using Briteria.Storage.Repositories;

namespace Briteria.UserInterface.Pages
{
    /// <summary>
    /// Activity page for choosing the subject of a new activity; it works as a result-returning
    /// page, so every exit goes through SetResult followed by Finish.
    /// </summary>
    [Activity(
        Label = "Select Subject Of New Activity",
        Icon = "@drawable/BriteriaLogo_ind",
        Theme = "@style/Theme.NoTitle"
    )]
    class SelectCategories : UActivity, View.IOnTouchListener
    {
        UGen_Search _searchLayoutView;
        CategoryNodeAdapter _adapter;
        CategoryNode _categoryTreeNode;
        /// <summary>
        /// Lower bound on how many rides plus categories must be checked before Save is accepted.
        /// </summary>
        int _minSelectedChecked;
        /// <summary>
        /// Negative values are clamped to 0, so -3 is stored as 0 and means no minimum.
        /// </summary>
        public int MinSelectedChecked
        {
            get { return _minSelectedChecked; }
            set
            {
                if (value < 0)
                    _minSelectedChecked = 0;
                else
                    _minSelectedChecked = value;
            }
        }

        int _maxSelectedChecked;
        /// <summary>
        /// A value of 0 means no upper limit and becomes int.MaxValue; a value below the current
        /// minimum is raised to it, so with a minimum of 2 setting 1 stores 2. The clamp reads
        /// MinSelectedChecked at assignment time, which is why OnCreate sets the minimum first.
        /// </summary>
        public int MaxSelectedChecked
        {
            get { return _maxSelectedChecked; }
            set
            {
                if (value == 0)
                    _maxSelectedChecked = int.MaxValue;
                else if (value < MinSelectedChecked)
                    _maxSelectedChecked = MinSelectedChecked;
                else
                    _maxSelectedChecked = value;
            }
        }

        /// <summary>
        /// True only when exactly one item is required (minimum and maximum both 1); the adapter
        /// then clears the previous selection before each new check.
        /// </summary>
        bool MutualExclusionChecked
        {
            get { return MinSelectedChecked == MaxSelectedChecked && MinSelectedChecked == 1; }
        }
        /// <summary>
        /// Hides the soft keyboard and consumes the touch when the touched view's exact runtime
        /// type is not EditText; touches on an EditText return false and are handled normally.
        /// </summary>
        bool View.IOnTouchListener.OnTouch(View v, MotionEvent e)
        {
            if (v.GetType() != typeof(EditText))
            {
                InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
                return true;
            }
            return false;
        }

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.select_categories_layout_top;
        }

        /// <summary>
        /// Returns Canceled with the given previous page, or the one this activity was started
        /// with, plus a left-to-right transition value.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            Intent returnIntent = new Intent();
            returnIntent.PutExtra("PreviousPage", previousPage ?? this.Intent.GetStringExtra("PreviousPage"));
            returnIntent.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);
            SetResult(Result.Canceled, returnIntent);
            Finish();
        }

        /// <summary>
        /// Each time the page comes back to the foreground, broadcasts are re-pointed to this
        /// activity and the network indicator is refreshed.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            AppServices.Broadcast.UpdateReceiverContext(this);

            RefreshNetworkStatus();
        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;

            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.select_categories);

            // The launching intent must carry SelectSubject_Path; a missing extra gives null and
            // ToList then throws.
            Init(this.Intent.GetStringArrayListExtra("SelectSubject_Path").ToList());
            Window.SetSoftInputMode(SoftInput.AdjustResize);
            this.RequestedOrientation = ScreenOrientation.Portrait;

            // Missing extras default to 0, which means no minimum and, through the
            // MaxSelectedChecked setter, no maximum.
            MinSelectedChecked = this.Intent.GetIntExtra("SelectSubject_MinSelectedItems", 0);
            MaxSelectedChecked = this.Intent.GetIntExtra("SelectSubject_MaxSelectedItems", 0);
            // Missing preselection arrays become empty so the adapter constructor always gets
            // arrays to copy.
            int[] selectedRides = this.Intent.GetIntArrayExtra("SelectSubject_SelectedRideIds") ?? Array.Empty<int>();
            int[] selectedCategory = this.Intent.GetIntArrayExtra("SelectSubject_SelectedCategoryIds") ?? Array.Empty<int>();

            ///// UI
            _searchLayoutView = new UGen_Search(this);
            _searchLayoutView.Init(FindViewById<LinearLayout>(Resource.Id.select_categories_layout_search), true);
            _searchLayoutView.SetText(AppResources.ButtonGeneric_select, string.Empty);

            // The connection is opened only to read the tree and closed at once; the tree stays in
            // memory and each search re-filters it without touching the database.
            SQLite.SQLiteConnection connection = Briteria.Common.App.Storage.NewDbConnection(Briteria.Common.AppSettings.CurrentUser.UserId);
            UtilDbRepo utilDb = new UtilDbRepo(connection);
            _categoryTreeNode = utilDb.GetCategoryTree();
            connection.Close();

            // The root node itself is never listed; every top-level child is flattened with no
            // filter, so all nodes start out visible.
            List<CategoryNode> nodes = new List<CategoryNode>();
            foreach (CategoryNode node in _categoryTreeNode.ChildNodes)
            {
                List<CategoryNode> cNodes = GetCategoryNode(node);
                if (cNodes.Any())
                    nodes.AddRange(cNodes);
            }

            CategoryNodeAdapterParameter par = new CategoryNodeAdapterParameter()
            {
                Nodes = nodes,
                MutualExclusion = MutualExclusionChecked,
                SelectedRides = selectedRides,
                SelectedCategory = selectedCategory
            };
            this._adapter = new CategoryNodeAdapter(this.ApplicationContext, par);
            
            // The scroll view is hidden so the list view alone shows the categories.
            FindViewById<ScrollView>(Resource.Id.select_categories_scroll_view).Visibility = ViewStates.Gone;
            FindViewById<ListView>(Resource.Id.select_categories_list_cat).Adapter = this._adapter;

            ImageButton searchButton = new ImageButton(this);
            _searchLayoutView.SetButton(searchButton);
            // Each click re-flattens the full in-memory tree with the current search text.
            // ChangeData clears all checks by default, including those preselected by the caller.
            searchButton.Click += (sender, arg) =>
            {
                var filter = _searchLayoutView.GetText();
                List<CategoryNode> cNodes = new List<CategoryNode>();
                foreach (CategoryNode node in _categoryTreeNode.ChildNodes)
                {
                    List<CategoryNode> newNodes = GetCategoryNode(node, filter);
                    if (newNodes.Any())
                        cNodes.AddRange(newNodes);
                }
                _adapter.ChangeData(cNodes);
            };

            UGen_GroupButtons groupButtons = new UGen_GroupButtons(this.ApplicationContext);
            groupButtons.Init(FindViewById<LinearLayout>(Resource.Id.select_categories_layout_button), true);
            groupButtons.SetNumberCols(2);

            Button saveButton = new Button(this);
            saveButton.Text = AppResources.ButtonGeneric_save;
            // The count adds checked rides and categories together; with a minimum of 1, a maximum
            // of 3 and 2 rides plus 2 categories checked, 4 exceeds 3 and only the toast is shown,
            // so the page stays open.
            saveButton.Click += (sender, arg) =>
            {
                List<int> rideIds = _adapter.SelectedRides;
                List<int> categoryIds = _adapter.SelectedCategories;

                int numSelected = rideIds.Count + categoryIds.Count;

                if (numSelected < MinSelectedChecked)
                {
                    string message = string.Format(AppResources.Msg_SelectCategories_at_least_elements, MinSelectedChecked);
                    Toast.MakeText(this, message, ToastLength.Long).Show();
                }
                else if (numSelected > MaxSelectedChecked)
                {
                    string message = string.Format(AppResources.Msg_SelectCategories_no_more_than_elements, MaxSelectedChecked);
                    Toast.MakeText(this, message, ToastLength.Long).Show();
                }
                else
                {
                    // The Ok result carries the id arrays and the descriptions;
                    // CustomStep_ControlId is passed back unchanged only when the caller supplied
                    // it.
                    Intent returnTrip = new Intent(this, typeof(ActivitiesPending));
                    returnTrip.PutExtra("SelectSubject_SelectedRideIds", rideIds.ToArray());
                    returnTrip.PutExtra("SelectSubject_SelectedCategoryIds", categoryIds.ToArray());
                    returnTrip.PutStringArrayListExtra("SelectSubject_SelectedDescriptions", _adapter.SelectedDescriptions);
                    returnTrip.PutExtra("ReturnedPage", "SelectSubject");
                    returnTrip.PutExtra("PreviousPage", "SelectSubject");
                    returnTrip.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);
                    if (this.Intent.HasExtra("CustomStep_ControlId"))
                        returnTrip.PutExtra("CustomStep_ControlId", this.Intent.GetIntExtra("CustomStep_ControlId", -1));

                    SetResult(Result.Ok, returnTrip);
                    Finish();
                }
            };
            groupButtons.Set(saveButton);

            Button cancelButton = new Button(this);
            cancelButton.Text = AppResources.ButtonGeneric_cancel;
            // Cancel goes through the standard back handling instead of setting a result here.
            cancelButton.Click += (sender, arg) =>
            {
                this.OnBackPressed();
            };
            groupButtons.Set(cancelButton);
        }

        void GetCategoryNode(CategoryNode node, ref List<CategoryNode> nodes, string filter = null)
        {
            if (string.IsNullOrEmpty(filter) || node.Description.ToLowerInvariant().Contains(filter.ToLowerInvariant()))
                nodes.Add(node);

            foreach (CategoryNode child in node.ChildNodes)
            {
                GetCategoryNode(child, ref nodes, filter);
            }
        }

        /// <summary>
        /// Returns the node followed by its kept descendants in depth-first order. A node is kept
        /// when its Description contains the filter case-insensitively or when any descendant is
        /// kept. Once a node matches, its children are searched with a null filter, so its whole
        /// subtree is kept. Example with filter "bus": under Transport with children Bus (child
        /// City bus) and Train, Bus matches, City bus is kept without filtering, Train is dropped,
        /// and Transport is kept as an ancestor, giving [Transport, Bus, City bus].
        /// </summary>
        List<CategoryNode> GetCategoryNode(CategoryNode node, string filter = null)
        {
            bool bFound = false;
            // bStartsWith is true only for a non-empty filter that this node matches; with an
            // empty filter it stays false while bFound below is true.
            bool bStartsWith = !string.IsNullOrEmpty(filter) && node.Description.ToLowerInvariant().Contains(filter.ToLowerInvariant());

            List<CategoryNode> nodes = new List<CategoryNode>();

            if (string.IsNullOrEmpty(filter) || node.Description.ToLowerInvariant().Contains(filter.ToLowerInvariant()))
                bFound = true;

            foreach (CategoryNode child in node.ChildNodes)
            {
                List<CategoryNode> cNodes = GetCategoryNode(child, bStartsWith ? null : filter);
                if (cNodes.Any())
                    nodes.AddRange(cNodes);
            }

            // Inserting at index 0 places each parent ahead of its descendants, so list order
            // follows the tree and Level drives the indentation.
            if (bFound || nodes.Any())
                nodes.Insert(0, node);
            return nodes;
        }

        /// <summary>
        /// When a child page reports MainMenu as its previous page, this page records it and closes
        /// as well, passing MainMenu on to its own caller.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);
                if (string.Equals(data.GetStringExtra("PreviousPage"), "MainMenu", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Intent.PutExtra("PreviousPage", "MainMenu");
                    OnBack("MainMenu");
                }
            }
        }

        /// <summary>
        /// Bundles the adapter's inputs: the flattened nodes, preselected ids and the single-choice
        /// flag.
        /// </summary>
        private class CategoryNodeAdapterParameter
        {
            public List<CategoryNode> Nodes { get; set; }
            public int[] SelectedRides { get; set; }
            public int[] SelectedCategory { get; set; }
            public bool MutualExclusion { get; set; }
        }

        /// <summary>
        /// List adapter that draws each flattened node with indentation and a checkbox and keeps
        /// checked ride ids and category ids in two separate lists, built as copies of the
        /// preselected arrays.
        /// </summary>
        private class CategoryNodeAdapter : BaseAdapter
        {
            readonly CategoryNodeAdapterParameter _param;
            readonly Context _context;

            List<CategoryNode> _categories;

            List<int> _checkedRides;
            public List<int> SelectedRides
            {
                get { return _checkedRides; }
            }

            List<int> _checkedCategories;
            public List<int> SelectedCategories
            {
                get { return _checkedCategories; }
            }

            /// <summary>
            /// In single-choice mode only one description is returned: the first checked ride if
            /// there is one, otherwise the first checked category. In multi mode descriptions
            /// follow the order of the currently displayed list, so only shown nodes contribute.
            /// </summary>
            public List<string> SelectedDescriptions
            {
                get
                {
                    List<string> descriptions = new List<string>();
                    if (_param.MutualExclusion)
                    {
                        if (_checkedRides.Any())
                        {
                            var rideId = _checkedRides.First();
                            var node = _categories.First(c => c.RideId.HasValue && c.RideId.Value == rideId);
                            descriptions.Add(node.Description);
                        }
                        else if (_checkedCategories.Any())
                        {
                            var categoryId = _checkedCategories.First();
                            var node = _categories.First(c => c.CategoryId.HasValue && c.CategoryId.Value == categoryId);
                            descriptions.Add(node.Description);
                        }
                    }
                    else
                    {
                        foreach (var c in _categories)
                        {
                            if (c.CategoryId.HasValue)
                            {
                                if (_checkedCategories.Contains(c.CategoryId.Value))
                                    descriptions.Add(c.Description);
                            }
                            if (c.RideId.HasValue)
                            {
                                if (_checkedRides.Contains(c.RideId.Value))
                                    descriptions.Add(c.Description);
                            }
                        }
                    }
                    return descriptions;
                }
            }

            public CategoryNodeAdapter(Context context, CategoryNodeAdapterParameter param)
            {
                this._context = context;
                this._param = param;
                this._categories = param.Nodes;
                this._checkedRides = new List<int>(param.SelectedRides);
                this._checkedCategories = new List<int>(param.SelectedCategory);
            }

            /// <summary>
            /// Replaces the displayed nodes; unless cleanSelected is false, both checked lists are
            /// emptied before the list is redrawn.
            /// </summary>
            public void ChangeData(List<CategoryNode> cNodes, bool cleanSelected = true)
            {
                _categories = cNodes;
                if (cleanSelected)
                {
                    _checkedRides.Clear();
                    _checkedCategories.Clear();
                }
                NotifyDataSetChanged();
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return position > 0 ? _categories[position].Description : string.Empty;
            }

            public override int Count
            {
                get { return _categories.Count; }
            }

            public override long GetItemId(int position)
            {
                int itemId = 0;
                if (position > 0)
                {
                    CategoryNode node = _categories[position - 1];
                    if (node.RideId.HasValue)
                        itemId = node.RideId.Value;
                    if (node.CategoryId.HasValue)
                        itemId = -node.CategoryId.Value;
                }
                return itemId;
            }

            private bool _ignorePropagation;
            /// <summary>
            /// Handlers are attached only when a new row view is inflated; recycled rows keep them,
            /// so the handlers read the row's current position from checkBox.Tag instead of
            /// capturing it. A click toggles the checkbox, which fires CheckedChange. A long click
            /// checks the node and its whole subtree in multi mode, or replaces the selection with
            /// just that node in single-choice mode.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view;
                if (convertView == null)
                {
                    view = ((LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.item_category, parent, false);

                    CheckBox checkBox = view.FindViewById<CheckBox>(Resource.Id.item_category_checkBox);
                    checkBox.CheckedChange += CategoryNodeAdapter_CheckedChange;

                    view.Click += (sender, args) =>
                    {
                        checkBox.Checked = !checkBox.Checked;
                    };

                    view.LongClick += (sender, args) =>
                    {
                        int currentPosition = (int)checkBox.Tag;
                        if (_param.MutualExclusion)
                        {
                            ClearLists();
                            InsertNodeAtPosition(currentPosition);
                        }
                        else
                        {
                            InsertNodeAndChildAtPosition(currentPosition);
                        }
                        NotifyDataSetChanged();
                    };
                }
                else
                    view = convertView;

                if (view.FindViewById<TextView>(Resource.Id.item_category_textView) != null)
                {
                    CategoryNode node = _categories[position];
                    Android.Graphics.Color color = node.RideId.HasValue ? Android.Graphics.Color.Red : Android.Graphics.Color.Black;
                    // Indentation grows 10 dp per level: Level 0 gives 10 dp and Level 2 gives 30
                    // dp, converted to pixels for the spacer view.
                    int leftMarging = (node.Level + 1) * 10;

                    view.FindViewById<View>(Resource.Id.item_category_marging).LayoutParameters.Width = PlatformHelper.ConvertDpToPixel(leftMarging, _context);

                    view.FindViewById<TextView>(Resource.Id.item_category_textView).Text = _categories[position].Description;
                    view.FindViewById<TextView>(Resource.Id.item_category_textView).SetTextColor(color);

                    // _ignorePropagation stays set while the checkbox is updated in code, so
                    // CheckedChange ignores the rebinding and the checked lists stay unchanged.
                    _ignorePropagation = true;
                    CheckBox checkBox = view.FindViewById<CheckBox>(Resource.Id.item_category_checkBox);
                    checkBox.Tag = position;
                    checkBox.Checked = (node.CategoryId.HasValue && _checkedCategories.Contains(node.CategoryId.Value)) ||
                        (node.RideId.HasValue && _checkedRides.Contains(node.RideId.Value));
                    _ignorePropagation = false;
                }
                return view;
            }

            void ClearLists()
            {
                _checkedRides.Clear();
                _checkedCategories.Clear();
            }

            /// <summary>
            /// Adds the node's category id and ride id, each only if present and not already
            /// listed, so the lists hold no duplicates.
            /// </summary>
            void InsertNodeAtPosition(int position)
            {
                CategoryNode node = _categories[position];
                if (node.CategoryId.HasValue)
                {
                    if (!_checkedCategories.Contains(node.CategoryId.Value))
                        _checkedCategories.Add(node.CategoryId.Value);
                }
                if (node.RideId.HasValue)
                {
                    if (!_checkedRides.Contains(node.RideId.Value))
                        _checkedRides.Add(node.RideId.Value);
                }
            }

            /// <summary>
            /// A category node adds its id and then recurses through ChildNodes of the tree, not
            /// the flattened list, so descendants hidden by a search filter are checked too. A ride
            /// node adds only its ride id, and when a node carries both ids only the category
            /// branch runs.
            /// </summary>
            void InsertNodeAndChildAtPosition(int position)
            {
                CategoryNode node = _categories[position];
                if (node.CategoryId.HasValue)
                {
                    if (!_checkedCategories.Contains(node.CategoryId.Value))
                        _checkedCategories.Add(node.CategoryId.Value);
                    foreach (CategoryNode child in node.ChildNodes)
                    {
                        InsertNodeAndChildAtPosition(child);
                    }
                }
                else if (node.RideId.HasValue)
                {
                    if (!_checkedRides.Contains(node.RideId.Value))
                        _checkedRides.Add(node.RideId.Value);
                }
            }

            /// <summary>
            /// Same recursion as the position-based overload, starting from a node instead of a
            /// list index.
            /// </summary>
            void InsertNodeAndChildAtPosition(CategoryNode node)
            {
                if (node.CategoryId.HasValue)
                {
                    if (!_checkedCategories.Contains(node.CategoryId.Value))
                        _checkedCategories.Add(node.CategoryId.Value);
                    foreach (CategoryNode child in node.ChildNodes)
                    {
                        InsertNodeAndChildAtPosition(child);
                    }
                }
                else if (node.RideId.HasValue)
                {
                    if (!_checkedRides.Contains(node.RideId.Value))
                        _checkedRides.Add(node.RideId.Value);
                }
            }

            /// <summary>
            /// Removes the node's category and ride ids if present; other nodes, including its
            /// children, keep their state.
            /// </summary>
            void RemoveNodeAtPosition(int position)
            {
                CategoryNode node = _categories[position];
                if (node.CategoryId.HasValue)
                {
                    if (_checkedCategories.Contains(node.CategoryId.Value))
                        _checkedCategories.Remove(node.CategoryId.Value);
                }
                if (node.RideId.HasValue)
                {
                    if (_checkedRides.Contains(node.RideId.Value))
                        _checkedRides.Remove(node.RideId.Value);
                }
            }

            /// <summary>
            /// In single-choice mode checking replaces the whole selection and unchecking clears
            /// it; in multi mode only this node's ids are added or removed. The redraw afterwards
            /// updates the other rows' checkboxes after a clear.
            /// </summary>
            void CategoryNodeAdapter_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
            {
                if (_ignorePropagation)
                    return;

                int position = (int)((CheckBox)sender).Tag;
                if (e.IsChecked)
                {
                    if (_param.MutualExclusion)
                        ClearLists();
                    InsertNodeAtPosition(position);
                }
                else if (_param.MutualExclusion)
                {
                    ClearLists();
                }
                else
                {
                    RemoveNodeAtPosition(position);
                }

                NotifyDataSetChanged();
            }
        }
    }
}
