/*
 * Android screen that shows a set of spare-part drawings one at a time, with a table of the parts
 * (tools) in the current drawing under the image. The launching Intent supplies the drawings as
 * XML strings, the start index and display flags. A horizontal fling on the table moves
 * `_imagePosition`, and `RefreshUI` then rebuilds the caption, the table and the attachment
 * message for that drawing. When the Intent carries a scheduled activity id, rows use a usages
 * layout, and tapping a row opens the usage input page. Its result is parsed and written through
 * `ActivityDbRepo`, and the caller is told through the result code whether anything changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briteria.Common;
using Briteria.Storage;
using Briteria.Storage.Repositories;
using static Briteria.Storage.SerDes;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using Briteria.BusinessLogic;
using Briteria.DataBuffer;
using Point = Android.Graphics.Point;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Table of spare parts", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    internal class SparePartsDrawing : UActivity
    {
        /// <summary>
        /// Keys for the extras read from the launching Intent. The path list and the spare part
        /// list are read with `ToList` or `foreach` in `OnCreate` and `RefreshUI`, so a caller must
        /// always supply both.
        /// </summary>
        public const string PathIntentName = "SparePartsDrawing_Path";
        public const string PositionIntentName = "SparePartsDrawing_Position";
        public const string ShowBasketIntentName = "SparePartsDrawing_ShowBasket";
        public const string SparePartListIntentName = "SparePartsDrawing_List";
        public const string SparePartIndexIntentName = "SparePartsDrawing_Index";
        public const string ScheduledActivityIdIntentName = "SpareParts_ScheduledActivityId";
        public const string LocalScheduledActivityIdIntentName = "SpareParts_LocalScheduledActivityId";
        public const string EditUsagesIntentName = "SpareParts_EditUsages";
        public const string ShowSuggestedIntentName = "SpareParts_ShowSuggested";
        public const string ShowMultipleSparePartIntentName = "SpareParts_ShowMultipleSparePart";

        /// <summary>
        /// Caption above the image, filled by `RefreshUI` with the drawing counter and tab
        /// reference.
        /// </summary>
        private UGen_ViewText _positionView;
        /// <summary>
        /// Viewer for the drawing images. Its own fling handling is turned off in `OnCreate`, and
        /// navigation is driven by the list's `SwipeTouchListener` instead.
        /// </summary>
        private UGen_ImageViewer _imageViewer;
        /// <summary>
        /// Feeds every touch on the spare parts list into a `GestureDetector` whose listener
        /// changes the shown drawing.
        /// </summary>
        private class SwipeTouchListener : Java.Lang.Object, View.IOnTouchListener
        {
            private readonly GestureDetector _gestureDetector;
            private readonly SparePartsDrawing _parent;
            public SwipeTouchListener(SparePartsDrawing parent)
            {
                _parent = parent;
                _gestureDetector = new GestureDetector(new GestureListener(_parent));
            }
            public bool OnTouch(View view, MotionEvent motionEvent)
            {
                // When the detector reports the event as handled, the list does not process it
                // further. Otherwise scrolling and row clicks behave normally.
                return _gestureDetector.OnTouchEvent(motionEvent);
            }
        }
        /// <summary>
        /// Turns horizontal flings into moves to the previous or next drawing of the parent
        /// activity.
        /// </summary>
        private class GestureListener : GestureDetector.SimpleOnGestureListener
        {
            private readonly SparePartsDrawing _parent;
            public GestureListener(SparePartsDrawing parent)
            {
                _parent = parent;
            }

            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX,
                float velocityY)
            {
                var result = false;

                // Android can report a fling without its start event, so a null event is simply
                // not treated as a swipe.
                if (e1 == null || e2 == null)
                {
                    return false;
                }

                var distanceX = e2.GetX() - e1.GetX();
                var distanceY = e2.GetY() - e1.GetY();
                // A swipe counts only when it is mostly horizontal and exceeds 100 pixels of
                // travel and 100 pixels per second. Example: dx = -150, dy = 40, vx = -300 goes to
                // `OnSwipeToLeft`, which shows the next drawing. Vertical flings go to the base
                // class, so the list still scrolls.
                if (Math.Abs(distanceX) > Math.Abs(distanceY))
                {
                    if ((Math.Abs(distanceX) > 100) && (Math.Abs(velocityX) > 100))
                    {
                        // A finger moving to the right shows the previous drawing, and moving to
                        // the left shows the next one.
                        if (distanceX > 0)
                        {
                            result = OnSwipeToRight();
                        }
                        else
                        {
                            result = OnSwipeToLeft();
                        }
                    }
                }
                else
                {
                    return base.OnFling(e1, e2, velocityX, velocityY);
                }

                return result;
            }

            /// <summary>
            /// Steps back one drawing unless the first one is already shown. It returns true only
            /// when the index actually changed.
            /// </summary>
            private bool OnSwipeToRight()
            {
                if (_parent._imagePosition > 0)
                {
                    // The old image is released before the index changes. The index must be
                    // updated before `RefreshUI`, which reads `_spareParts[_imagePosition]`, and
                    // before the viewer is reloaded at the new position.
                    _parent._imageViewer.DeleteImage();
                    _parent._imagePosition--;
                    _parent.RefreshUI();
                    _parent._imageViewer.SetImageInfos(_parent._spareParts.Select(s => ImageInfo.FromSparePart(s, true)).ToList(), _parent._imagePosition);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            private bool OnSwipeToLeft()
            {
                // Upper bound is the last index. Example: with 3 drawings, a swipe at position 2
                // returns false and nothing changes.
                if (_parent._imagePosition < _parent._spareParts.Count - 1)
                {
                    _parent._imageViewer.DeleteImage();
                    _parent._imagePosition++;
                    _parent.RefreshUI();
                    _parent._imageViewer.SetImageInfos(_parent._spareParts.Select(s => ImageInfo.FromSparePart(s, true)).ToList(), _parent._imagePosition);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        private ListView _sparePartsListView;
        private SparePartToolsAdapter _sparePartToolsAdapter;
        /// <summary>
        /// Index into `_spareParts` of the drawing on screen. It is shared by the gesture listener,
        /// `RefreshUI`, the open-image click and `OnActivityResult`.
        /// </summary>
        private int _imagePosition;
        /// <summary>
        /// Drawings deserialized in `OnCreate`. Their `Tools` lists are changed in place when a
        /// usage is saved.
        /// </summary>
        private List<SparePartEx> _spareParts;
        private List<String> _images;

        /// <summary>
        /// Settings for the table adapter, built once in `RefreshUI` from Intent extras and kept
        /// for the adapter's lifetime.
        /// </summary>
        private class SparePartToolsAdapterParameter
        {
            public bool ShowBasket { get; set; }
            public int ScheduledActivityId { get; set; }
            public int LocalScheduledActivityId { get; set; }
            public bool UsagesIsEditable { get; set; }
            public string SparePartTableTabRef { get; set; }
            public List<SparePartToolEx> SparePartTools { get; set; }
            /// <summary>
            /// True when either id is non-zero. Local ids may be negative, so the check is for
            /// non-zero rather than positive. It selects the usages layout and behaviour.
            /// </summary>
            public bool IsActivityView { get { return ScheduledActivityId != 0 || LocalScheduledActivityId != 0; } }
        }

        /// <summary>
        /// List adapter where position 0 is a header row and positions 1..N map to
        /// `_sparePartTools[position - 1]`. Each row is built with the standard or the usages
        /// layout, depending on `IsActivityView`.
        /// </summary>
        private class SparePartToolsAdapter : BaseAdapter
        {
            private readonly Context _context;
            private readonly SparePartToolsAdapterParameter _parameter;
            private List<SparePartToolEx> _sparePartTools;
            /// <summary>
            /// Captured once at construction. A guest user never gets the row click that opens
            /// usage editing.
            /// </summary>
            readonly bool _readonlyMode;
            public SparePartToolsAdapter(Context context, SparePartToolsAdapterParameter parameter)
            {
                _context = context;
                _parameter = parameter;
                _sparePartTools = _parameter.SparePartTools;
                _readonlyMode = AppSettings.CurrentUser.IsGuest;
            }

            /// <summary>
            /// Only swaps the list. The caller must call `NotifyDataSetChanged` afterwards, as
            /// `RefreshUI` does.
            /// </summary>
            public void ChangeData(List<SparePartToolEx> sparePartTools)
            {
                _sparePartTools = sparePartTools;
            }

            /// <summary>
            /// One extra row for the header, so an empty tool list still shows the header.
            /// </summary>
            public override int Count => _sparePartTools.Count + 1;
            public override Java.Lang.Object GetItem(int position)
            {
                // The header row maps to an empty string, and data rows map to their product code.
                return position > 0 ? _sparePartTools[position - 1].SP_ProductCode : string.Empty;
            }
            public override long GetItemId(int position)
            {
                // The header row maps to id 0. `OnActivityResult` uses this to turn the list
                // position returned by the usage page back into a `ToolId`.
                return position > 0 ? _sparePartTools[position - 1].ToolId : 0;
            }
            public override int GetItemViewType(int position)
            {
                return base.GetItemViewType(position);
            }
            /// <summary>
            /// Both layouts share the header/data position scheme and differ only in columns and
            /// click handling.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                if (_parameter.IsActivityView)
                {
                    return GetUsagesView(position, convertView, parent);
                }
                return GetStandardView(position, convertView, parent);
            }
            /// <summary>
            /// Builds the header row or a tool row for the plain drawing view (no scheduled
            /// activity).
            /// </summary>
            private View GetStandardView(int position, View convertView, ViewGroup parent)
            {
                View view;
                if (position == 0)
                {
                    // Check if an existing view is being reused, otherwise inflate the view
                    if (convertView == null || convertView.FindViewById<LinearLayout>(Resource.Id.list_item) == null)
                    {
                        // Every row reports the same view type, so the recycled view may come from
                        // the other layout. The id probe rejects such a view, and a new one is
                        // inflated.
                        view = ((LayoutInflater) _context.GetSystemService(Context.LayoutInflaterService)).Inflate(
                            Resource.Layout.outfit_spare_part_tools_header, parent, false);
                    }
                    else
                    {
                        view = convertView;
                    }

                    // The refresh-flag column is never shown here. The three header captions are
                    // set on every bind, so a reused header stays correct.
                    view.FindViewById<TextView>(Resource.Id.header_for_refresh_flag).Visibility = ViewStates.Gone;
                    // Load the item information on this list item
                    view.FindViewById<TextView>(Resource.Id.header_for_num_in_tab).Text = AppResources.InputUsages_marker_short;
                    view.FindViewById<TextView>(Resource.Id.header_for_item_code).Text = AppResources.InputUsages_code;
                    view.FindViewById<TextView>(Resource.Id.header_for_stock_str).Text = AppResources.InputUsages_inventory;
                }
                else
                {
                    // Check if an existing view is being reused, otherwise inflate the view
                    if (convertView == null || convertView.FindViewById<LinearLayout>(Resource.Id.header_for_list_item) == null)
                    {
                        view = ((LayoutInflater) _context.GetSystemService(Context.LayoutInflaterService)).Inflate(
                            Resource.Layout.outfit_spare_part_tools_data, parent, false);

                        // The quantity field is hidden only when the row is inflated. This is
                        // enough because `ShowBasket` does not change for the adapter's lifetime.
                        if (!_parameter.ShowBasket)
                        {
                            view.FindViewById<EditText>(Resource.Id.add_part_quantity).Visibility = ViewStates.Gone;
                        }
                    }
                    else
                    {
                        view = convertView;
                    }

                    // Alternating row shading: because the header is position 0, the first data
                    // row (position 1) gets the second style, and position 2 gets the first.
                    if (position % 2 == 0)
                    {
                        view.FindViewById<TextView>(Resource.Id.num_in_tab).SetBackgroundResource(Resource.Drawable.row_list_style);
                        view.FindViewById<EditText>(Resource.Id.add_part_quantity).SetBackgroundResource(Resource.Drawable.row_list_style);
                        view.FindViewById<TextView>(Resource.Id.item_code).SetBackgroundResource(Resource.Drawable.row_list_style); ;
                        view.FindViewById<TextView>(Resource.Id.description).SetBackgroundResource(Resource.Drawable.row_list_style); ;
                        view.FindViewById<TextView>(Resource.Id.um).SetBackgroundResource(Resource.Drawable.row_list_style); ;
                        view.FindViewById<TextView>(Resource.Id.stock_str).SetBackgroundResource(Resource.Drawable.row_list_style); ;
                        view.FindViewById<ImageView>(Resource.Id.add_part_view).SetBackgroundResource(Resource.Drawable.row_list_style); ;
                    }
                    else
                    {
                        view.FindViewById<TextView>(Resource.Id.num_in_tab).SetBackgroundResource(Resource.Drawable.row_list_style_second);
                        view.FindViewById<EditText>(Resource.Id.add_part_quantity).SetBackgroundResource(Resource.Drawable.row_list_style_second);
                        view.FindViewById<TextView>(Resource.Id.item_code).SetBackgroundResource(Resource.Drawable.row_list_style_second); ;
                        view.FindViewById<TextView>(Resource.Id.description).SetBackgroundResource(Resource.Drawable.row_list_style_second); ;
                        view.FindViewById<TextView>(Resource.Id.um).SetBackgroundResource(Resource.Drawable.row_list_style_second); ;
                        view.FindViewById<TextView>(Resource.Id.stock_str).SetBackgroundResource(Resource.Drawable.row_list_style_second);
                        view.FindViewById<ImageView>(Resource.Id.add_part_view).SetBackgroundResource(Resource.Drawable.row_list_style_second); ;
                    }

                    // Only the last data row (position N, because of the header offset) gets
                    // bottom padding to close the table border. Every other row resets it to 0,
                    // because a recycled view may still carry last-row padding.
                    if (position == _sparePartTools.Count)
                    {
                        view.FindViewById<LinearLayout>(Resource.Id.add_part_layout).SetPadding(2f.ConvertDpToPixel(_context), 0, 2f.ConvertDpToPixel(_context), 2f.ConvertDpToPixel(_context));
                        view.FindViewById<LinearLayout>(Resource.Id.header_for_list_item).SetPadding(4f.ConvertDpToPixel(_context), 0, 4f.ConvertDpToPixel(_context), 4f.ConvertDpToPixel(_context));
                    }
                    else
                    {
                        view.FindViewById<LinearLayout>(Resource.Id.add_part_layout).SetPadding(2f.ConvertDpToPixel(_context), 0, 2f.ConvertDpToPixel(_context), 0);
                        view.FindViewById<LinearLayout>(Resource.Id.header_for_list_item).SetPadding(4f.ConvertDpToPixel(_context), 0, 4f.ConvertDpToPixel(_context), 0);
                    }

                    if (view.FindViewById<TextView>(Resource.Id.num_in_tab) != null)
                    {
                        // Fills the columns from the tool at `position - 1`, which matches the
                        // header offset.
                        view.FindViewById<TextView>(Resource.Id.num_in_tab).Text = _sparePartTools[position - 1].SP_NumInTab;
                        view.FindViewById<TextView>(Resource.Id.item_code).Text = _sparePartTools[position - 1].SP_ProductCode;
                        view.FindViewById<TextView>(Resource.Id.description).Text = _sparePartTools[position - 1].ToolDescription;
                        view.FindViewById<TextView>(Resource.Id.um).Text = _sparePartTools[position - 1].Um;
                        view.FindViewById<TextView>(Resource.Id.stock_str).Text = _sparePartTools[position - 1].StockStr;
                    }
                }
                return view;
            }

            /// <summary>
            /// Same structure as `GetStandardView`, plus a used-quantity column and, when editing
            /// is allowed, a click that opens the usage input page.
            /// </summary>
            private View GetUsagesView(int position, View convertView, ViewGroup parent)
            {
                View view;
                if (position == 0)
                {
                    // Check if an existing view is being reused, otherwise inflate the view
                    if (convertView == null || convertView.FindViewById<LinearLayout>(Resource.Id.list_item) == null)
                    {
                        view = ((LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService)).Inflate(
                            Resource.Layout.sparepart_usages_header, parent, false);
                    }
                    else
                    {
                        view = convertView;
                    }

                    view.FindViewById<TextView>(Resource.Id.header_for_refresh_flag).Visibility = ViewStates.Gone;
                    // Load the item information on this list item
                    view.FindViewById<TextView>(Resource.Id.header_for_num_in_tab).Text = AppResources.InputUsages_marker_short;
                    view.FindViewById<TextView>(Resource.Id.header_for_item_code).Text = AppResources.InputUsages_code;
                    view.FindViewById<TextView>(Resource.Id.header_for_stock_str).Text = AppResources.InputUsages_inventory;
                    view.FindViewById<TextView>(Resource.Id.header_for_used_str).Text = AppResources.InputUsages_used;
                }
                else
                {
                    // Check if an existing view is being reused, otherwise inflate the view
                    if (convertView == null || convertView.FindViewById<LinearLayout>(Resource.Id.header_for_list_item) == null)
                    {
                        view = ((LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService)).Inflate(
                            Resource.Layout.sparepart_usages_data, parent, false);

                        // The basket column of the usages layout is hidden when the caller
                        // disabled the basket.
                        if (!_parameter.ShowBasket)
                        {
                            view.FindViewById<EditText>(Resource.Id.num_in_tab_usages).Visibility = ViewStates.Gone;
                        }

                        // The handler is attached only when the row is inflated, so a recycled
                        // view keeps it. That is why it reads the row position from the tag set on
                        // each bind instead of capturing the parameter.
                        if (_parameter.UsagesIsEditable && !_readonlyMode)
                        {
                            view.Click += (sender, args) =>
                            {
                                var position = (int) view.FindViewById<TextView>(Resource.Id.num_in_tab).Tag;
                                var activity = (UActivity) _context;
                                // Starts the usage input page for a result. It passes the
                                // navigation path, the list position, the tool as XML and the
                                // drawing's tab reference, and `OnActivityResult` handles the
                                // reply.
                                var i = new Intent(activity, typeof(InputSpartePartUsages));
                                i.PutExtra("PreviousPage", activity.Intent.GetStringExtra("PreviousPage"));
                                i.PutStringArrayListExtra("InputSparePartsUsages_PathIntentName",
                                    activity.Intent.GetStringArrayListExtra(PathIntentName).ToList());
                                i.PutExtra("InputSparePartsUsages_Position", position);
                                i.PutExtra("InputSparePartsUsages", ObjectToXmlString(_sparePartTools[position-1]));
                                i.PutExtra("InputSparePartsUsages_Group",
                                    _parameter.SparePartTableTabRef);
                                activity.StartActivityForResult(i, 0);
                                activity.OverridePendingTransition(Resource.Animation.slide_right_in,
                                    Resource.Animation.slide_right_out);
                            };
                        }
                    }
                    else
                    {
                        view = convertView;
                    }

                    // The tag is refreshed on every bind so a recycled row's click handler opens
                    // the tool it now shows.
                    view.FindViewById<TextView>(Resource.Id.num_in_tab).Tag = position;
                    if (position % 2 == 0)
                    {
                        view.FindViewById<TextView>(Resource.Id.num_in_tab).SetBackgroundResource(Resource.Drawable.row_list_style);
                        view.FindViewById<EditText>(Resource.Id.num_in_tab_usages).SetBackgroundResource(Resource.Drawable.row_list_style);
                        view.FindViewById<TextView>(Resource.Id.item_code).SetBackgroundResource(Resource.Drawable.row_list_style);
                        view.FindViewById<TextView>(Resource.Id.description).SetBackgroundResource(Resource.Drawable.row_list_style);
                        view.FindViewById<TextView>(Resource.Id.um).SetBackgroundResource(Resource.Drawable.row_list_style);
                        view.FindViewById<TextView>(Resource.Id.stock_str).SetBackgroundResource(Resource.Drawable.row_list_style);
                        view.FindViewById<TextView>(Resource.Id.used_str).SetBackgroundResource(Resource.Drawable.row_list_style);
                        view.FindViewById<ImageView>(Resource.Id.usages_view).SetBackgroundResource(Resource.Drawable.row_list_style);
                    }
                    else
                    {
                        view.FindViewById<TextView>(Resource.Id.num_in_tab).SetBackgroundResource(Resource.Drawable.row_list_style_second);
                        view.FindViewById<EditText>(Resource.Id.num_in_tab_usages).SetBackgroundResource(Resource.Drawable.row_list_style_second);
                        view.FindViewById<TextView>(Resource.Id.item_code).SetBackgroundResource(Resource.Drawable.row_list_style_second);
                        view.FindViewById<TextView>(Resource.Id.description).SetBackgroundResource(Resource.Drawable.row_list_style_second);
                        view.FindViewById<TextView>(Resource.Id.um).SetBackgroundResource(Resource.Drawable.row_list_style_second);
                        view.FindViewById<TextView>(Resource.Id.stock_str).SetBackgroundResource(Resource.Drawable.row_list_style_second);
                        view.FindViewById<TextView>(Resource.Id.used_str).SetBackgroundResource(Resource.Drawable.row_list_style_second);
                        view.FindViewById<ImageView>(Resource.Id.usages_view).SetBackgroundResource(Resource.Drawable.row_list_style_second);
                    }

                    if (position == _sparePartTools.Count)
                    {
                        view.FindViewById<LinearLayout>(Resource.Id.usages_layout).SetPadding(2f.ConvertDpToPixel(_context), 0, 2f.ConvertDpToPixel(_context), 2f.ConvertDpToPixel(_context));
                        view.FindViewById<LinearLayout>(Resource.Id.header_for_list_item).SetPadding(4f.ConvertDpToPixel(_context), 0, 4f.ConvertDpToPixel(_context), 4f.ConvertDpToPixel(_context));
                    }
                    else
                    {
                        view.FindViewById<LinearLayout>(Resource.Id.usages_layout).SetPadding(2f.ConvertDpToPixel(_context), 0, 2f.ConvertDpToPixel(_context), 0);
                        view.FindViewById<LinearLayout>(Resource.Id.header_for_list_item).SetPadding(4f.ConvertDpToPixel(_context), 0, 4f.ConvertDpToPixel(_context), 0);
                    }


                    if (view.FindViewById<TextView>(Resource.Id.num_in_tab) != null)
                    {
                        view.FindViewById<TextView>(Resource.Id.num_in_tab).Text = _sparePartTools[position - 1].SP_NumInTab;
                        view.FindViewById<TextView>(Resource.Id.item_code).Text = _sparePartTools[position - 1].SP_ProductCode;
                        view.FindViewById<TextView>(Resource.Id.description).Text = _sparePartTools[position - 1].ToolDescription;
                        view.FindViewById<TextView>(Resource.Id.um).Text = _sparePartTools[position - 1].Um;
                        view.FindViewById<TextView>(Resource.Id.stock_str).Text = _sparePartTools[position - 1].StockStr;
                        // The used-quantity column reads `UsedQuantityStr` of the same tool, which
                        // reflects changes saved through `OnActivityResult` after the list is
                        // rebuilt.
                        view.FindViewById<TextView>(Resource.Id.used_str).Text = _sparePartTools[position-1].UsedQuantityStr;
                    }
                }
                return view;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // While this screen is active, the shared broadcast receiver is pointed at it, and the
            // network indicator is refreshed.
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.sparepart;
        }

        /// <summary>
        /// Releases the image and returns to the caller. The result is Ok only after a usage has
        /// been saved on this screen, and Canceled otherwise. A `previousPage` argument overrides
        /// the one received, which lets a "MainMenu" return pass through.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            _imageViewer.DeleteImage();
            _imageViewer.SetImageDrawable(null);
            // signal Result to the caller
            var i = new Intent();
            i.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
            i.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);
            i.PutExtra("ReturnedPage", "SparePartDrawing");
            SetResult(_dataChanged ? Result.Ok : Result.Canceled, i);
            Finish();
        }

        /// <summary>
        /// Set by `OnActivityResult` after a usage return, and read by `OnBack` to choose the
        /// result code.
        /// </summary>
        private bool _dataChanged = false;

        /// <summary>
        /// Setup order matters: the Intent data is loaded first, then the caption and image views,
        /// then the list listener and image list, and finally `RefreshUI`, which needs all of them.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.sparepart);
            // A missing path extra makes `ToList` throw, so callers must always pass it.
            Init(Intent.GetStringArrayListExtra(PathIntentName).ToList());
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = ScreenOrientation.Portrait;
            _spareParts = new List<SparePartEx>();
            foreach (var sparePart in Intent.GetStringArrayListExtra(SparePartListIntentName))
            {
                // Each extra entry is one XML-serialized drawing. The detected encoding is
                // discarded.
                var result = sparePart.XmlStringToObject<SparePartEx>(out XmlEncoding _);
                _spareParts.Add(result);
            }

            // Defaults to the first drawing. The value must be a valid index, because `RefreshUI`
            // indexes `_spareParts` with it directly.
            _imagePosition = Intent.GetIntExtra(SparePartIndexIntentName, 0);
            // The caption is a one-cell, single-line table with no separators.
            _positionView = new UGen_ViewText(ApplicationContext);
            _positionView.Init(FindViewById<LinearLayout>(Resource.Id.image_position), true);
            _positionView.SetSeparatorSize(0, 0);
            _positionView.SetTableSize(1, 1);
            _positionView.SetSingleLine(true);
            ((ViewGroup.MarginLayoutParams)_positionView.View.LayoutParameters).SetMargins(4f.ConvertDpToPixel(this), 4f.ConvertDpToPixel(this), 4f.ConvertDpToPixel(this), 4f.ConvertDpToPixel(this));

            var openImage = FindViewById<ImageView>(Resource.Id.open_image);
            // Opens the file of whichever drawing is current when tapped, not the one shown at
            // creation.
            openImage.Click += delegate
            {
                FileManager.OpenImage(_spareParts[_imagePosition].GetFileData(), this);
            };
            _imageViewer = FindViewById<UGen_ImageViewer>(Resource.Id.imageView);
            _imageViewer.DisableOnFling = true;
            // Sizes the image to the screen width minus the layout's horizontal margins and 2 dp,
            // at a 4:3 ratio. Example: a 1080 px screen with 8 px margins each side and 2 dp = 5
            // px gives width 1059 and height 3*1059/4 = 794 (integer division). The margins are
            // read before `SetMargins` replaces them with 4 dp.
            var d = WindowManager.DefaultDisplay;
            var ss = new Point();
            d.GetSize(ss);
            var ivLayOut = (ViewGroup.MarginLayoutParams)FindViewById<ImageView>(Resource.Id.imageView)
                .LayoutParameters;
            var imageWidth = ss.X - ivLayOut.LeftMargin - ivLayOut.RightMargin - 2f.ConvertDpToPixel(this);
            ivLayOut.Width = imageWidth;
            ivLayOut.Height = 3 * imageWidth / 4;
            ivLayOut.SetMargins(4f.ConvertDpToPixel(this), 4f.ConvertDpToPixel(this), 4f.ConvertDpToPixel(this), 4f.ConvertDpToPixel(this));

            _sparePartsListView = FindViewById<ListView>(Resource.Id.list);
            // Swipe navigation is attached to the table, not to the image.
            _sparePartsListView.SetOnTouchListener(new SwipeTouchListener(this));
            _imageViewer.SetImageInfos(_spareParts.Select(s => ImageInfo.FromSparePart(s, true)).ToList(),
                _imagePosition);
            RefreshUI();
        }

        /// <summary>
        /// Redraws everything that depends on `_imagePosition`: the caption, the tool table and the
        /// attachment status. It is called on create, after each swipe and after a saved usage.
        /// </summary>
        private void RefreshUI()
        {
            var spare = _spareParts[_imagePosition];
            var title = Path.GetFileNameWithoutExtension(spare.Filename);
            var sparePartTabRef = spare.SP_TabRef;
            // Falls back to the file name when there is no tab reference. Example: Filename
            // "pump_A.pdf" with an empty `SP_TabRef` gives "pump_A". With the multiple flag at
            // index 1 of 5, the caption becomes "2/5   pump_A".
            var tabRef = !string.IsNullOrEmpty(sparePartTabRef) ? sparePartTabRef : title;
            var framePosition = Intent.GetBooleanExtra(ShowMultipleSparePartIntentName, false)
                ? $"{_imagePosition + 1}/{_spareParts.Count}   {tabRef}"
                : $"{tabRef}";
            _positionView.SetElement(0, 0, null, framePosition);
            // The adapter and its settings are created only on the first call. Later calls replace
            // only the tool list, so `SparePartTableTabRef` keeps the value of the drawing shown
            // at creation.
            if (_sparePartToolsAdapter == null)
            {
                var activityId = Intent.GetIntExtra(ScheduledActivityIdIntentName, 0);
                var localActivityId = Intent.GetIntExtra(LocalScheduledActivityIdIntentName, 0);
                var usagesAreEditable = Intent.GetBooleanExtra(EditUsagesIntentName, false);
                var parameter = new SparePartToolsAdapterParameter
                {
                    ShowBasket = Intent.GetBooleanExtra(ShowBasketIntentName, true),
                    ScheduledActivityId = activityId,
                    LocalScheduledActivityId = localActivityId,
                    UsagesIsEditable = usagesAreEditable,
                    SparePartTools = spare.Tools.OrderBy(t => t.SPNumInTab_Value).ToList(),
                    SparePartTableTabRef = spare.SP_TabRef
                };

                _sparePartToolsAdapter = new SparePartToolsAdapter(this, parameter);
                _sparePartsListView.Adapter = _sparePartToolsAdapter;
            }
            else
            {
                _sparePartToolsAdapter.ChangeData(spare.Tools.OrderBy(t => t.SPNumInTab_Value).ToList());
                _sparePartToolsAdapter.NotifyDataSetChanged();
                // After switching drawings, the list jumps back to the first row below the header.
                _sparePartsListView.SetSelectionAfterHeaderView();
            }

            var imageView = FindViewById<ImageView>(Resource.Id.open_image);
            var message = FindViewById<TextView>(Resource.Id.text_download_request);
            // The open button appears only when the file is downloaded and still present locally.
            // Otherwise a message explains why: downloaded but missing locally, missing on the
            // server, or download still scheduled.
            if (spare.FileDownloaded && !spare.FileNotFoundLocal)
            {
                imageView.Visibility = ViewStates.Visible;
                message.Visibility = ViewStates.Gone;
            }
            else
            {
                imageView.Visibility = ViewStates.Gone;
                message.Visibility = ViewStates.Visible;
                if (spare.FileDownloaded)
                {
                    message.Text = AppResources.Msg_Attachment_local_missing;
                }
                else
                {
                    message.Text = spare.FileNotFoundRemote ? AppResources.Msg_Attachment_remote_missing : AppResources.Msg_Attachment_download_scheduled;
                }
            }
        }

        /// <summary>
        /// Handles returns from pages started here. A return asking for "MainMenu" closes this
        /// screen too, and a return from the usage page saves the entered quantity for the matching
        /// tool.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);
                if (string.Equals(data.GetStringExtra("PreviousPage"), "MainMenu", StringComparison.OrdinalIgnoreCase))
                {
                    OnBack(previousPage: "MainMenu");
                }
                else if (data.HasExtra("ReturnedPage") && string.Equals(data.GetStringExtra("ReturnedPage"), "InputSparePartsUsages", StringComparison.OrdinalIgnoreCase))
                {
                    var quantity = data.GetStringExtra("InputSparePartsUsages_Quantity");
                    var warehouseId = data.GetIntExtra("InputSparePartsUsages_Warehouse", -1);
                    // The position is the list position including the header, mapped through
                    // `GetItemId` to a `ToolId`. A missing extra gives 0, which is the header and
                    // maps to `ToolId` 0.
                    var position = data.GetIntExtra("InputSparePartsUsages_Position", 0);
                    if (_sparePartToolsAdapter != null)
                    {
                        var toolId = (int)_sparePartToolsAdapter.GetItemId(position);
                        var spare = _spareParts[_imagePosition];
                        var spp = spare.Tools.FirstOrDefault(t => t.ToolId == toolId);
                        if (spp != null)
                        {
                            // Cultures are tried in order: UI culture, current culture, then
                            // English. Example: with an Italian UI, "1.5" fails because
                            // `NumberStyles.Float` does not allow the "." group separator, and it
                            // parses as 1.5 on a later attempt. If all three fail, the tool keeps
                            // its previous `WarehouseUsageQuantity`.
                            if (double.TryParse(quantity, NumberStyles.Float, CultureInfo.CurrentUICulture, out var usedQty))
                            {
                                spp.WarehouseUsageQuantity = new WarehouseUsageQuantity
                                {
                                    WarehouseId = warehouseId,
                                    Quantity = usedQty
                                };
                            }
                            else if (double.TryParse(quantity, NumberStyles.Float, CultureInfo.CurrentCulture, out usedQty))
                            {
                                spp.WarehouseUsageQuantity = new WarehouseUsageQuantity
                                {
                                    WarehouseId = warehouseId,
                                    Quantity = usedQty
                                };
                            }
                            else if (double.TryParse(quantity, NumberStyles.Float, new CultureInfo("en"), out usedQty))
                            {
                                spp.WarehouseUsageQuantity =
                                    new WarehouseUsageQuantity { WarehouseId = warehouseId, Quantity = usedQty };
                            }

                            var userId = AppSettings.CurrentUser.UserId;

                            // A new connection is opened for the current user, and the activity to
                            // update is found from the Intent ids.
                            var rep = new ActivityDbRepo(App.Storage.NewDbConnection(userId));
                            var activityId = Intent.GetIntExtra(ScheduledActivityIdIntentName, 0);
                            var localActivityId = Intent.GetIntExtra(LocalScheduledActivityIdIntentName, 0);
                            ScheduledActivityEx activity = null;
                            // A negative local id means the activity was created on the device, so
                            // both ids are used for the lookup. Otherwise a positive server id is
                            // required. With neither, the activity stays null and an exception is
                            // thrown.
                            if (localActivityId < 0)
                            {
                                activity = rep.GetScheduledActivity(activityId, localActivityId, true);
                            }
                            else if (activityId > 0)
                            {
                                activity = rep.GetScheduledActivity(activityId, null, true);
                            }

                            if (activity == null)
                            {
                                throw new InvalidDataException("activity not found");
                            }

                            // Usage is recorded on the current user's participation, which is
                            // created when it does not exist yet.
                            var partecipation = activity.Partecipations.FirstOrDefault(p => p.User.UserId == userId);
                            if (partecipation == null)
                            {
                                partecipation = rep.InsertPartecipationFromApp(activity, userId);
                            }

                            var partecipationUsages =
                                partecipation.PartecipationUsages.FirstOrDefault(t => t.ToolId == toolId);
                            if (partecipationUsages == null)
                            {
                                // The same timestamp-based value fills both the id and the local
                                // id of the new usage row.
                                var id = LocalEntityHelper.GetNewTimeStampId();
                                partecipationUsages = new ActivityPartecipationUsagesEx
                                {
                                    ActivityPartecipationUsageId = id,
                                    LocalActivityPartecipationUsageId = id,
                                    ActivityPartecipationId = partecipation.ActivityPartecipationId,
                                    LocalActivityPartecipationId = partecipation.LocalActivityPartecipationId,
                                    ToolId = toolId
                                };
                                partecipationUsages = rep.InsertActivityPartecipationUsagesFromApp(partecipationUsages, userId);
                            }

                            // The warehouse and quantity are copied only when a parsed quantity
                            // exists for this tool.
                            if (spp.WarehouseUsageQuantity != null)
                            {
                                partecipationUsages.WarehouseId = spp.WarehouseUsageQuantity.WarehouseId;
                                partecipationUsages.UsedQty = spp.WarehouseUsageQuantity.Quantity;
                            }

                            // The participation and its usage row are saved first, and then the
                            // activity is flagged to be committed.
                            rep.UpdatePartecipationFromApp(partecipation);
                            rep.UpdatePartecipationUsagesFromApp(partecipationUsages);
                            rep.MarkScheduledActivityToBeCommitted(activity.ScheduledActivityId);
                        }

                        // Set whenever the usage page returned, even if no tool matched.
                        // `RefreshUI` then rebuilds the table from `spare.Tools`, where `spp` was
                        // changed in place.
                        _dataChanged = true;
                        RefreshUI();
                    }
                }
            }
        }

        /// <summary>
        /// Reacts to the busy state of a `UILockManager`: it shows or hides the wait dialog and
        /// shows any error message as a short toast.
        /// </summary>
        public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
            // The property name comes from an expression on a temporary `UILockManager`, so it
            // follows a rename of `IsBusy` instead of relying on a literal string.
            if (args.PropertyName == DataBuffer.Common.GetPropertyName(() => (new UILockManager()).IsBusy))
            {
                if (sender is UILockManager lm)
                {
                    if (lm.IsBusy)
                        PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy,
                            AppResources.Msg_Generic_retrieving);
                    else
                        PresentationManager.HideWaitDialog();
                    var messageError = lm.ErrorMessage;
                    if (!string.IsNullOrEmpty(messageError))
                        Toast.MakeText(this, messageError, ToastLength.Short).Show();
                }
            }
        }
    }
}
