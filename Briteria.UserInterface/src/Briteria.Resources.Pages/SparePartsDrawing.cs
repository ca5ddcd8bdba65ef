/*
 * Shows one spare-parts drawing at a time from a list of image paths passed in the launching
 * intent, with a table of the spare parts linked to that drawing below it. OnCreate reads the
 * paths, the matching image ids and the starting index from the intent, sizes the image view and
 * attaches a swipe listener to the parts list. RefreshUI then loads the parts for the current
 * image id through UILockManager and hands them to ListSparePartsFoundAdapter. Horizontal flings
 * on the list change _ImagesPosition, the index every step shares, and reload both the image and
 * the table. Going back frees the displayed bitmap and returns a Canceled result that carries the
 * previous page and a slide direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.ComponentModel;
using Briteria.Utils;
using Briteria.DataLogic.BusinessDataLogic;
using Briteria.BusinessLogic;
using Briteria.DataBuffer;
using Briteria.BusinessLogic.RepoManager.FileServerManager_WebServiceBKGround;
using Briteria.UIEntities.Entities;
using Java.Lang;
using Briteria.Resources.UserControls;
using Briteria.UserInterface.Resources.pages;
using Briteria.UserInterface.Resources.Receivers;
using Android.Graphics;
using Android.Content.PM;
using Java.IO;
using Android.Content;
using Logger;
using Android.Views.InputMethods;
using Android.Graphics.Drawables;
using Android.Runtime;
using rides.protocol;
using Briteria.BusinessLogic.RepoManager;
using Briteria.DataLogic.DataAccessObject;

namespace Briteria.Resources.Pages
{
    [Activity(Label = "Table of spare parts", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class SparePartsDrawing : UActivity
    {
        /// <summary>
        /// Single-cell text table that shows "index/count   name" for the current drawing.
        /// </summary>
        private UGen_ViewText _Position;
        /// <summary>
        /// File name of the current drawing; OnCreate strips its extension before it is first
        /// shown.
        /// </summary>
        private string SparePartsDrawing_Position;
        private UGen_ImageViewer _Image;
        private ImageView _Button;

        /// <summary>
        /// Paths of all drawings. _ImagesPosition indexes this list, and the same index is used on
        /// imageID, so the two lists must line up entry for entry.
        /// </summary>
        private List<string> _Images;
        private int _ImagesPosition;

        ListView _ListSparePartsFound;
        /// <summary>
        /// One row of the parts table; number is left null, so the unit field shows empty.
        /// </summary>
        class SpareParts
        {
            public string id { get; set; }
            public string itemId { get; set; }
            public int? number { get; set; } = null;
            public string description { get; set; }
        };
        ListSparePartsFoundAdapter _ListSparePartsFoundAdapter;

        /// <summary>
        /// Attachment file ids from the intent, one per entry in _Images, used by RefreshUI to find
        /// the cached spare-part record.
        /// </summary>
        List<Java.Lang.Integer> imageID;

        /// <summary>
        /// List handed to the adapter; element 0 is a null placeholder for the column title row.
        /// </summary>
        private List<SpareParts> _SparePartsList;

        protected override void OnResume()
        {
            base.OnResume();

            // Points the shared receiver at this activity so its callbacks reach the page now in
            // front.
            Receivers.BR.updateReceiverContext(this);

            refreshNetworkStatus();
        }

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.SparePartsDrawing_LayoutActivity;
        }

        /// <summary>
        /// Disposes the shown bitmap before finishing so its memory goes with the page. A page that
        /// handles results the way OnActivityResult below does reads PreviousPage and Translation
        /// to pick an animation and to decide whether to keep unwinding.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            // The cast assumes that the image view holds a BitmapDrawable whenever a drawable is
            // set.
            if (_Image.Drawable != null)
            {
                ((BitmapDrawable)_Image.Drawable).Dispose();
            }

            _Image.SetImageDrawable(null);

            Intent result = new Intent();
            // An explicit previousPage, such as "MainMenu" passed from OnActivityResult, overrides
            // the one this page was opened with.
            if (previousPage != null)
                result.PutExtra("PreviousPage", previousPage);
            else
                result.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
            result.PutExtra("Translation", "LeftToRight");
            SetResult(Result.Canceled, result);
            Finish();
        }

        /// <summary>
        /// Builds the same label as RefreshUI and appends " % n" when a percentage is given; e.g.
        /// position 2 of 5 for "Pump" at 40 gives "3/5   Pump % 40".
        /// </summary>
        private void refreshImageLabel(string title, string filename, int? percentage, bool isCancelable = true)
        {
            if (percentage == null)
                _Position.SetElement(0, 0, null, (_ImagesPosition + 1).ToString() + "/" + _Images.Count.ToString() + "   " + SparePartsDrawing_Position);
            else
                _Position.SetElement(0, 0, null, (_ImagesPosition + 1).ToString() + "/" + _Images.Count.ToString() + "   " + SparePartsDrawing_Position + " % " + percentage.ToString());

        }

        private List<string> _ImagesFull = new List<string>();
        /// <summary>
        /// Collects full paths in the order they arrive; the image click handler uses the entry at
        /// _ImagesPosition when one exists.
        /// </summary>
        private void returnedPath(string path, int? a, int? b)
        {
            _ImagesFull.Add(path);
        }


        /// <summary>
        /// The steps run in this order: layout and Init first, then intent data, then the label
        /// view, because later steps read _Images and _Position.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            (Application as UnhandledExceptionApplication).CurrentActivity = this;
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.SparePartsDrawing_Layout);

            Init(Intent.GetStringArrayListExtra("SparePartsDrawingPath").ToList());

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = ScreenOrientation.Portrait;

            imageID = Intent.GetIntegerArrayListExtra("ImageIDs").ToList();
            _ImagesPosition = Intent.GetIntExtra("SparePartsDrawing_ImageNumber", 0);
            _Images = Intent.GetStringArrayListExtra("SparePartsDrawing_Images").ToList();

            // Takes the last path segment, e.g. ".../Pump.jpg" gives "Pump.jpg".
            SparePartsDrawing_Position = _Images[_ImagesPosition].Split('/').Last();

            #region Nav tables et text
            _Position = new UGen_ViewText(this.ApplicationContext);
            _Position.Init((LinearLayout)FindViewById(Resource.Id.SparePartsDrawing_Position), true);
            _Position.SetSeparatorSize(0, 0);
            _Position.SetTableSize(1, 1);
            _Position.SetSingleLine(true);
            ((ViewGroup.MarginLayoutParams)_Position._View.LayoutParameters).SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(4), ConvertDpToPixels(4), ConvertDpToPixels(4));
            #endregion

            // Removes the final extension and its dot: from "Pump.jpg" it drops "jpg" (3
            // characters) plus 1 more, leaving "Pump".
            SparePartsDrawing_Position = SparePartsDrawing_Position.Substring(0, SparePartsDrawing_Position.Length - SparePartsDrawing_Position.Split('.').Last().Length - 1);

            List<int> imageIDLst = imageID.ConvertAll(e => (int)e);


            #region Image
            // Tapping the drawing opens ImageFullPage at the current index, with fling navigation
            // turned off there.
            FindViewById<ImageView>(Resource.Id.SparePartsDrawing_Image).Click += (s, arg) =>
            {


                var ImagePathString = new List<string>();

                _ImagesFull.ForEach(i =>
                {
                    (ImagePathString as ICollection<string>).Add(i);
                });

                Intent intent = new Intent(this, typeof(ImageFullPage));
                // If a full path was collected for this index, that path is sent alone; otherwise
                // the whole path list is sent and ImageViewerNumber selects the entry.
                if (ImagePathString != null && ImagePathString.Count > _ImagesPosition)
                    intent.PutExtra("stringPathImage", ImagePathString[_ImagesPosition]);
                else
                {
                    var aux = _Images[_ImagesPosition].Split('/');
                    var name = aux[aux.Length - 1];

                    intent.PutStringArrayListExtra("ImageViewerPath", _Images);
                }

                intent.PutExtra("ImageViewerNumber", _ImagesPosition);
                intent.PutExtra("ShowImageViewerNumber", false);
                intent.PutExtra("DisableOnFling", true);
                StartActivity(intent);

            };

            // This is the same view as the click target above, typed as the custom viewer. Its own
            // fling switch is set off; page changes here come from swipes on the parts list.
            _Image = FindViewById<UGen_ImageViewer>(Resource.Id.SparePartsDrawing_Image);
            _Image.DisableOnFling = true;

            Display myDisplay = WindowManager.DefaultDisplay;
            var screenSize = new Point();
            myDisplay.GetSize(screenSize);
            ViewGroup.MarginLayoutParams vp = (ViewGroup.MarginLayoutParams)FindViewById<ImageView>(Resource.Id.SparePartsDrawing_Image).LayoutParameters;
            // The width fills the screen minus the layout's existing horizontal margins and 2dp;
            // those margins are read before SetMargins below changes them. The height keeps a 4:3
            // ratio, e.g. with a 1080px screen, no margins and density 3: w = 1080 - 6 = 1074, and
            // height = 3*1074/4 = 805 with integer division.
            int w = screenSize.X - (vp.LeftMargin + vp.RightMargin + ConvertDpToPixels(2));
            vp.Width = w;
            vp.Height = 3 * w / 4;
            vp.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(4), ConvertDpToPixels(4), ConvertDpToPixels(4));
            #endregion

            #region List of spare Parts found
            _ListSparePartsFound = FindViewById<ListView>(Resource.Id.SparePartsDrawing_ListSparePartsFound);
            // Swipes are detected on the parts list, not on the image.
            _ListSparePartsFound.SetOnTouchListener(new OnSwipeTouchListener(this));

            #endregion

            // Loads the current drawing into the viewer; this runs before RefreshUI, which fills
            // the table and the label asynchronously.
            _Image.SetImagesURIFromSparePartsDrawing(_Images, _ImagesPosition);

            RefreshUI();
        }

        /// <summary>
        /// Finds the cache entry whose fileId matches the current image id and loads its parts
        /// through UILockManager, which drives Activity_OnBusy. It converts the parts to rows, then
        /// creates the adapter on first use or swaps in the new data after that. When no ids were
        /// passed nothing changes, not even the label.
        /// </summary>
        private async void RefreshUI()
        {
            List<SparePartsTable> sparePartsFound = null;

            if (imageID != null && imageID.Count > 0)
            {
                // Null when no cached spare-part list matches this file id, which leaves
                // sparePartsFound null so the table is emptied below.
                var fileDataCache = Storage.sparePartList.Find(ssl => ssl.fileId == imageID[_ImagesPosition].IntValue());


                if (fileDataCache != null)
                {
                    sparePartsFound = await UILockManager.Execute(FileAttachmentRepository.GetAttachmentSparepars(fileDataCache.fileId));
                }

                if (sparePartsFound != null && sparePartsFound.Count > 0)
                {

                    _SparePartsList = new List<SpareParts>();

                    for (int i = 0; i < sparePartsFound.Count; i++)
                    {
                        var sparepart = new SpareParts();
                        sparepart.id = sparePartsFound[i].SP_NumInTab;
                        sparepart.itemId = sparePartsFound[i].SparePart.SP_ProductCode;
                        sparepart.number = null;
                        sparepart.description = sparePartsFound[i].SparePart.Description;

                        _SparePartsList.Add(sparepart);
                    }


                    // The null at index 0 becomes the header row that the adapter's GetView draws
                    // at position 0.
                    _SparePartsList.Insert(0, null);

                    if (_ListSparePartsFoundAdapter == null)
                    {
                        // ShowBasket defaults to true and decides whether each row's unit field is
                        // visible.
                        _ListSparePartsFoundAdapter = new ListSparePartsFoundAdapter(this, Intent.GetBooleanExtra("ShowBasket", true), _SparePartsList);
                        _ListSparePartsFound.Adapter = _ListSparePartsFoundAdapter;
                    }
                    else
                    {
                        _ListSparePartsFoundAdapter.ChangeData(_SparePartsList);
                        _ListSparePartsFoundAdapter.NotifyDataSetChanged();
                        // Scrolls back to the top so a new drawing's parts start from their first
                        // row.
                        _ListSparePartsFound.SetSelectionAfterHeaderView();
                    }

                }
                else if (_ListSparePartsFoundAdapter != null)
                {
                    // With no parts the table is emptied, header row included.
                    _ListSparePartsFoundAdapter.ChangeData(new List<SpareParts>());
                    _ListSparePartsFoundAdapter.NotifyDataSetChanged();
                }

                // Label text, e.g. index 2 of 5 for "Pump" gives "3/5   Pump".
                _Position.SetElement(0, 0, null, (_ImagesPosition + 1).ToString() + "/" + _Images.Count.ToString() + "   " + SparePartsDrawing_Position);
            }


        }

        /// <summary>
        /// Plays the return animation that the closing page asked for. If that page asked to go
        /// back to MainMenu, this page closes too, so the request passes up the stack.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (data != null)
            {
                if (data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
                    OverridePendingTransition(Resource.Animation.current_activity_from_top_to_bottom, Resource.Animation.new_activity_from_top_to_bottom);
                else if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
                    OverridePendingTransition(Resource.Animation.current_activity_from_left_to_right, Resource.Animation.new_activity_from_left_to_right);

                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                    OnBack("MainMenu");
            }
        }

        public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
            UILockManager stub = null;
            // Common.GetPropertyName turns the lambda into the name of IsBusy; the null stub only
            // supplies the member expression.
            if (args.PropertyName == Common.GetPropertyName(() => stub.IsBusy))
            {
                var lockManager = sender as UILockManager;
                // Shows the busy dialog while the lock manager works, and hides it once it is done
                // or when the sender is not a UILockManager.
                if (lockManager != null && lockManager.IsBusy)
                    PresentationManager.ShowMessageDialog(this, "Busy", "Retrieving ....", false, null);
                else
                    PresentationManager.HideMessageDialog();

                if (lockManager != null)
                {
                    // Any error message left on the lock manager is shown as a long toast after
                    // each IsBusy change.
                    string errorMessage = lockManager.ErrorMessage;
                    if (!string.IsNullOrEmpty(errorMessage))
                        Toast.MakeText(this, errorMessage, ToastLength.Long).Show();
                }
            }
        }

        /// <summary>
        /// Passes touch events on the parts list to a GestureDetector, whose listener turns
        /// horizontal flings into page changes.
        /// </summary>
        class OnSwipeTouchListener : Java.Lang.Object, View.IOnTouchListener
        {

            GestureDetector _GestureDetector;
            SparePartsDrawing _SparePartsDrawing;
            public OnSwipeTouchListener(SparePartsDrawing sparePartsDrawing)
            {
                _SparePartsDrawing = sparePartsDrawing;
                var gestureListener = new GestureListener(_SparePartsDrawing);
                _GestureDetector = new GestureDetector(gestureListener);
            }

            public bool OnTouch(View view, MotionEvent motionEvent)
            {
                // The detector's result is returned, so the list sees the touch as consumed only
                // when the detector reports it.
                return _GestureDetector.OnTouchEvent(motionEvent);
            }
        }

        class GestureListener : GestureDetector.SimpleOnGestureListener
        {
            SparePartsDrawing _SparePartsDrawing;
            public GestureListener(SparePartsDrawing sparePartsDrawing)
            {
                _SparePartsDrawing = sparePartsDrawing;
            }

            public override bool OnDown(MotionEvent e)
            {
                return base.OnDown(e);
            }

            /// <summary>
            /// A fling counts as a page change only when horizontal movement beats vertical and
            /// both the distance and the horizontal speed pass the RRConstants thresholds; vertical
            /// flings go to the base handler.
            /// </summary>
            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                bool result = false;
                float distanceX = e2.GetX() - e1.GetX();
                float distanceY = e2.GetY() - e1.GetY();
                if (System.Math.Abs(distanceX) > System.Math.Abs(distanceY))
                {
                    if (System.Math.Abs(distanceX) > RRConstants.DISTANCE_THRESHOLD && System.Math.Abs(velocityX) > RRConstants.VELOCITY_THRESHOLD)
                    {
                        // A positive distanceX means the finger moved right, which shows the
                        // previous drawing.
                        if (distanceX > 0)
                            OnSwipeToRight();
                        else
                            OnSwipeToLeft();
                    }
                }
                else
                    return base.OnFling(e1, e2, velocityX, velocityY);
                return result;
            }

            /// <summary>
            /// Moves to the previous drawing unless already at index 0. Order matters here: the old
            /// image is deleted, the index and name change, and only then do RefreshUI and the
            /// viewer read the new index.
            /// </summary>
            public bool OnSwipeToRight()
            {
                if (_SparePartsDrawing._ImagesPosition > 0)
                {
                    _SparePartsDrawing._Image.DeleteImage();
                    _SparePartsDrawing._ImagesPosition--;
                    _SparePartsDrawing.SparePartsDrawing_Position = _SparePartsDrawing._Images[_SparePartsDrawing._ImagesPosition].Split('/').Last();
                    _SparePartsDrawing.RefreshUI();
                    _SparePartsDrawing._Image.SetImagesURIFromSparePartsDrawing(_SparePartsDrawing._Images, _SparePartsDrawing._ImagesPosition);

                    return true;
                }
                else
                    return false;
            }

            /// <summary>
            /// Mirror of OnSwipeToRight that stops at the last index of _Images.
            /// </summary>
            public bool OnSwipeToLeft()
            {
                if (_SparePartsDrawing._ImagesPosition < _SparePartsDrawing._Images.Count - 1)
                {
                    _SparePartsDrawing._Image.DeleteImage();
                    _SparePartsDrawing._ImagesPosition++;
                    _SparePartsDrawing.SparePartsDrawing_Position = _SparePartsDrawing._Images[_SparePartsDrawing._ImagesPosition].Split('/').Last();
                    _SparePartsDrawing.RefreshUI();
                    _SparePartsDrawing._Image.SetImagesURIFromSparePartsDrawing(_SparePartsDrawing._Images, _SparePartsDrawing._ImagesPosition);


                    return true;
                }
                else
                    return false;
            }
        };

        /// <summary>
        /// Rows of the parts table: row 0 holds the column titles and rows 1 and up hold the parts,
        /// with the basket flag controlling the unit field.
        /// </summary>
        class ListSparePartsFoundAdapter : BaseAdapter
        {
            Context _Context;
            bool _IsBasket;
            private List<SpareParts> _SparePartsList;

            public ListSparePartsFoundAdapter(Context context, bool isBasket, List<SpareParts> _SparePartsList)
            {
                _Context = context;
                _IsBasket = isBasket;
                this._SparePartsList = _SparePartsList;
            }

            /// <summary>
            /// Empties the list held so far, which is the list the activity passed in earlier, then
            /// adopts the new one.
            /// </summary>
            public void ChangeData(List<SpareParts> sparePartsList)
            {
                _SparePartsList.Clear();
                _SparePartsList = sparePartsList;
            }

            public override int Count
            {
                get
                {
                    return _SparePartsList.Count;
                }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return _SparePartsList[position].itemId;
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            /// <summary>
            /// All rows report the same view type, so GetView checks a recycled view for a
            /// header-only or item-only element before reusing it.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                return base.GetItemViewType(position);
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view;

                if (position == 0)
                {
                    // A recycled view is reused as the header only if it holds the header's
                    // Managment_ThumbnailImage element, which is then hidden.
                    if (convertView == null || convertView.FindViewById<TextView>(Resource.Id.Managment_ThumbnailImage) == null)
                        view = ((LayoutInflater)_Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.ListViewSparePartFound_ColumnTitles, parent, false);
                    else
                        view = convertView;
                    view.FindViewById<TextView>(Resource.Id.Managment_ThumbnailImage).Visibility = ViewStates.Gone;

                }
                else
                {
                    // Item rows are recognised by ItemScrollView. The unit field is hidden only
                    // when a row is inflated, so recycled rows keep the state they were inflated
                    // with.
                    if (convertView == null || convertView.FindViewById<LinearLayout>(Resource.Id.ItemScrollView) == null)
                    {
                        view = ((LayoutInflater)_Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.ListViewSparePartFound_Items, parent, false);
                        if (!_IsBasket)
                            view.FindViewById<EditText>(Resource.Id.ListSparePartsFoundAdapter_UnitValue).Visibility = ViewStates.Gone;
                    }
                    else
                        view = convertView;

                    // Stripes rows by position; the header takes index 0, so the first part, at
                    // index 1, gets the odd color.
                    if (position % 2 == 0)
                    {
                        view.FindViewById<TextView>(Resource.Id.ListSparePartsFoundAdapter_Number).SetBackgroundResource(Resource.Color.SparePartsFound_Even);
                        view.FindViewById<EditText>(Resource.Id.ListSparePartsFoundAdapter_UnitValue).SetBackgroundResource(Resource.Color.SparePartsFound_Even);
                        view.FindViewById<TextView>(Resource.Id.ListSparePartsFoundAdapter_ItemID).SetBackgroundResource(Resource.Color.SparePartsFound_Even);
                        view.FindViewById<TextView>(Resource.Id.ListSparePartsFoundAdapter_NameSparePart).SetBackgroundResource(Resource.Color.SparePartsFound_Even);
                        view.FindViewById<ImageView>(Resource.Id.ListSparePartsFoundAdapter_messageImage).SetBackgroundResource(Resource.Color.SparePartsFound_Even); 
                    }
                    else
                    {
                        view.FindViewById<TextView>(Resource.Id.ListSparePartsFoundAdapter_Number).SetBackgroundResource(Resource.Color.SparePartsFound_Odd);
                        view.FindViewById<EditText>(Resource.Id.ListSparePartsFoundAdapter_UnitValue).SetBackgroundResource(Resource.Color.SparePartsFound_Odd);
                        view.FindViewById<TextView>(Resource.Id.ListSparePartsFoundAdapter_ItemID).SetBackgroundResource(Resource.Color.SparePartsFound_Odd);
                        view.FindViewById<TextView>(Resource.Id.ListSparePartsFoundAdapter_NameSparePart).SetBackgroundResource(Resource.Color.SparePartsFound_Odd);
                        view.FindViewById<ImageView>(Resource.Id.ListSparePartsFoundAdapter_messageImage).SetBackgroundResource(Resource.Color.SparePartsFound_Odd);
                    }

                    // The last row also gets bottom padding, 2dp inside and 4dp outside, which
                    // closes the table frame; at density 3 these are 6px and 12px.
                    if (position == _SparePartsList.Count - 1)
                    {
                        view.FindViewById<LinearLayout>(Resource.Id.ItemScrollView).SetPadding((int)(2 * view.Resources.DisplayMetrics.Density), 0, (int)(2 * view.Resources.DisplayMetrics.Density), (int)(2 * view.Resources.DisplayMetrics.Density));
                        view.FindViewById<LinearLayout>(Resource.Id.ContentScrollView).SetPadding((int)(4 * view.Resources.DisplayMetrics.Density), 0, (int)(4 * view.Resources.DisplayMetrics.Density), (int)(4 * view.Resources.DisplayMetrics.Density));
                    }
                    else
                    {
                        view.FindViewById<LinearLayout>(Resource.Id.ItemScrollView).SetPadding((int)(2 * view.Resources.DisplayMetrics.Density), 0, (int)(2 * view.Resources.DisplayMetrics.Density), 0);
                        view.FindViewById<LinearLayout>(Resource.Id.ContentScrollView).SetPadding((int)(4 * view.Resources.DisplayMetrics.Density), 0, (int)(4 * view.Resources.DisplayMetrics.Density), 0);
                    }

                    if (view.FindViewById<TextView>(Resource.Id.ListSparePartsFoundAdapter_Number) != null)
                    {
                        view.FindViewById<TextView>(Resource.Id.ListSparePartsFoundAdapter_Number).Text = _SparePartsList[position].id;
                        // number is null here, and a null int? formats as an empty string, so the
                        // unit field starts blank.
                        view.FindViewById<EditText>(Resource.Id.ListSparePartsFoundAdapter_UnitValue).Text = _SparePartsList[position].number.ToString();
                        view.FindViewById<TextView>(Resource.Id.ListSparePartsFoundAdapter_ItemID).Text = _SparePartsList[position].itemId;
                        view.FindViewById<TextView>(Resource.Id.ListSparePartsFoundAdapter_NameSparePart).Text = _SparePartsList[position].description;
                        if (_IsBasket)
                        {
                            view.FindViewById<EditText>(Resource.Id.ListSparePartsFoundAdapter_UnitValue).Text = _SparePartsList[position].number.ToString();
                        }
                    }
                }

                return view;
            }
        }
    }
}
