/*
 * Builds a grid of selectable cells, each with an optional title, body text, image and check box,
 * followed by a separator line. Init must run first to create the table and the separator.
 * SetTableSize then creates the rows and the cells, storing them in _cells under keys of the form
 * "row|col"; the per-cell setters and getters only work after that. SetCheckBox, usually reached
 * through SetElement, sets a box's state and attaches a tap handler to the cell. That handler
 * enforces either single selection or a minimum number of checked boxes, and keeps countChecked in
 * step.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Net.Wifi;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Logger;

namespace Briteria.Resources.UserControls
{
    class UGen_TableCheckBox : UserControl
    {
        //Controles
        private TableLayout _TableItems;
        /// <summary>
        /// Grid size from the last SetTableSize call; the getters and the exclusive-selection
        /// handler use these to bound their checks and loops.
        /// </summary>
        private int _numRows;
        private int _numCols;
        /// <summary>
        /// countElement counts the cells created since Init, adding numRows*numCols per
        /// SetTableSize call, and it caps MinSelectedChecked. countChecked is the running count of
        /// checked boxes, kept by SetCheckBox and the tap handlers.
        /// </summary>
        private int countElement;
        private int countChecked;
        private int minSelectedChecked;
        /// <summary>
        /// One grid cell: _CellGroup holds the title and then _Cell, a horizontal row of body,
        /// image and check box. _ClickAttached records that SetCheckBox has already hooked the tap
        /// handler, so repeated calls do not add a second one.
        /// </summary>
        class MyCell
        {
            public LinearLayout _CellGroup;
            public LinearLayout _Cell;
            public bool _ClickAttached;
            public TextView _Title { get; set; }
            public TextView _Body { get; set; }
            public ImageView _Image { get; set; }
            public CheckBox _CheckBox { get; set; }
            public MyCell(Context context, bool isVertical)
            {
                //Inicializar controles
                _CellGroup = new LinearLayout(context);
                LinearLayout.LayoutParams lyTitle;
                // Vertical puts the title above the row, at width MatchParent with weight 1.
                // Horizontal puts title and row side by side, each wrapping its content. The same
                // params object is used for both children added at the end.
                if (isVertical)
                {
                    lyTitle = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 1);
                    _CellGroup.Orientation = Orientation.Vertical;
                }
                else
                {
                    lyTitle = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                    _CellGroup.Orientation = Orientation.Horizontal;
                }

                LinearLayout.LayoutParams lyCell = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                lyCell.Gravity = GravityFlags.CenterVertical;

                // Sizes are in dp scaled by screen density: with Density 2.0 the image is 40x40
                // pixels and the check box 70x60.
                LinearLayout.LayoutParams lyImage = new LinearLayout.LayoutParams((int)(20 * context.Resources.DisplayMetrics.Density), (int)(20 * context.Resources.DisplayMetrics.Density));
                lyImage.Gravity = GravityFlags.CenterVertical;

                LinearLayout.LayoutParams lyCheckBox = new LinearLayout.LayoutParams((int)(35 * context.Resources.DisplayMetrics.Density), (int)(30 * context.Resources.DisplayMetrics.Density));
                lyCheckBox.Gravity = GravityFlags.CenterVertical;

                _Cell = new LinearLayout(context);
                _Cell.Orientation = Orientation.Horizontal;

                _Title = new TextView(context);
                _Body = new TextView(context);
                _Image = new ImageView(context);
                _CheckBox = new CheckBox(context);

                _Title.SetTextAppearance(context, Resource.Style.gen_tableCheckBox_title);
                _Body.SetTextAppearance(context, Resource.Style.gen_tableCheckBox_body);
                // The box itself does not take taps, so a tap on the row goes to _Cell, whose
                // Click handler set in SetCheckBox changes the state and the counter.
                _CheckBox.Clickable = false;

                _Cell.AddView(_Body, lyCell);
                _Cell.AddView(_Image, lyImage);
                _Cell.AddView(_CheckBox, lyCheckBox);
                
                _CellGroup.AddView(_Title, lyTitle);
                _CellGroup.AddView(_Cell, lyTitle);
            }
        }
        /// <summary>
        /// Keyed by row + "|" + col, so row 1 column 12 is "1|12". Every setter looks cells up this
        /// way, and a key outside the created grid throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, MyCell> _cells;
        private View _Separator;
        /// <summary>
        /// Clamped into 0..countElement when set: with 6 cells, 9 becomes 6 and -1 becomes 0.
        /// Because the cap reads countElement at that moment, set this after SetTableSize; before
        /// that, any value becomes 0.
        /// </summary>
        public int MinSelectedChecked {
            get
            {
                return minSelectedChecked;
            }
            set
            {
                if (value < 0)
                {
                    minSelectedChecked = 0;
                }
                else if (value > countElement)
                {
                    minSelectedChecked = countElement;
                }
                else
                {
                    minSelectedChecked = value;
                }
            }
        }
        /// <summary>
        /// When true, a tap selects one cell and clears all others, and SetCheckBox caps
        /// countChecked at 1. Init resets it to false, so set it after Init.
        /// </summary>
        public bool MutualExclusionChecked { get; set; }
        //Constructores
        public UGen_TableCheckBox(Context context) : base(context) { }
        //Constructores y metodos
        protected override int ClientResourceId()
        {
            return Resource.Layout.gen_table_checkbox;
        }
        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            // Runs before the lookups below, which read _View.
            base.Init(layout, attachToRoot);

            _Container = Resource.Id.gen_tableCheckBox_group_main;

            // Counts start from zero for the grid that SetTableSize builds next.
            countChecked = 0;
            countElement = 0;
            MutualExclusionChecked = false;

            // The table goes into the items group with 10 dp side margins; the separator is added
            // to the same group afterwards, so it sits below the table.
            _TableItems = new TableLayout(_Context);
            LinearLayout.LayoutParams lyItems = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            lyItems.SetMargins(ConvertDpToPixels(10), ConvertDpToPixels(0), ConvertDpToPixels(10), ConvertDpToPixels(0));
            _View.FindViewById<LinearLayout>(Resource.Id.gen_tableCheckBox_group_items).AddView(_TableItems, lyItems);

            LinearLayout.LayoutParams lyHome = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ConvertDpToPixels(2));
            lyHome.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));
            _Separator = new View(_Context);
            // The separator starts 2 dp tall and full width, in a fixed grey; SetSeparatorSize can
            // resize or hide it later.
            _Separator.SetBackgroundColor(new Color(153, 153, 153, 255));
            _View.FindViewById<LinearLayout>(Resource.Id.gen_tableCheckBox_group_items).AddView(_Separator, lyHome);
        }
        public void SetSeparatorSize(double height = 0, double width = 0)
        {
            if (height == 0 && width == 0)
            {
                _Separator.Visibility = ViewStates.Gone;
            }
            else
            {
                _Separator.Visibility = ViewStates.Visible;
                LinearLayout.LayoutParams lyHome;
                if (width == 0)
                {
                    lyHome = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ConvertDpToPixels(height));
                }
                else if (height == 0)
                {
                    lyHome = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(1));
                }
                else
                {
                    lyHome = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(height));
                }

                // Uses the same margins as Init and also centres the line, setting a new params
                // object on the separator.
                lyHome.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));
                lyHome.Gravity = GravityFlags.CenterHorizontal;
                _Separator.LayoutParameters = lyHome;
            }
        }

        /// <summary>
        /// Must run after Init, which creates _TableItems. Each call starts a new _cells dictionary
        /// and appends its rows to the table.
        /// </summary>
        public void SetTableSize(int numRows, int numCols, bool isVertical = true)
        {
            _numRows = numRows;
            _numCols = numCols;
            _cells = new Dictionary<string, MyCell>();

            TableRow.LayoutParams lyCell;
            TableRow.LayoutParams lyRows;
            // In vertical mode every cell gets weight 1, so the cells in a row share its width
            // equally; in horizontal mode they wrap their content.
            if (isVertical)
            {
                lyCell = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 1);               
            }
            else
            {                
                lyCell = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            }
            lyRows = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 1);
            for (int row = 0; row < numRows; row++)
            {
                TableRow tableRow = new TableRow(_Context);

                for (int col = 0; col < numCols; col++)
                {
                    MyCell myCell = new MyCell(_Context, isVertical);
                    // Example: SetTableSize(2, 3) creates keys "0|0" through "1|2" and adds 6 to
                    // countElement.
                    _cells.Add(row + "|" + col, myCell);
                    tableRow.AddView(myCell._CellGroup, lyCell);
                    countElement++;
                }
                
                _TableItems.AddView(tableRow, lyRows);
            }
        }

        public void SetColSpan(int row, int col, int span)
        {
        }
        
        /// <summary>
        /// Only the counter changes; no box is checked here.
        /// </summary>
        public void SetAllCheck() {
            countChecked = countElement;
        }
        /// <summary>
        /// A null chechBox hides the box and makes the cell untappable; otherwise the box gets the
        /// given state. With checkManually true, setting the state is all that happens, with no
        /// counting and no tap handler. With checkManually false, the counter follows the change,
        /// is raised to MinSelectedChecked, is capped at 1 under mutual exclusion, and the tap
        /// handler is attached once.
        /// </summary>
        public void SetCheckBox(int row, int col, bool? chechBox = false, bool checkManually = false)
        {
            string key = row + "|" + col;
            if (chechBox != null)
            {
                // The old state is read first so the counter moves only on a real change: setting
                // an already checked box to true leaves countChecked as it is.
                bool wasChecked = _cells[key]._CheckBox.Checked;
                _cells[key]._CheckBox.Checked = chechBox.Value;

                if (!checkManually)
                {
                    _cells[key]._Cell.Clickable = true;

                    if (_cells[key]._CheckBox.Checked && !wasChecked)
                    {
                        countChecked++;
                    }
                    else if (!_cells[key]._CheckBox.Checked && wasChecked)
                    {
                        countChecked--;
                    }

                    // Example: with MinSelectedChecked 2 and only one box set so far, countChecked
                    // becomes 2.
                    if (countChecked < MinSelectedChecked)
                    {
                        countChecked = MinSelectedChecked;
                    }

                    if (MutualExclusionChecked && countChecked > 1)
                    {
                        countChecked = 1;
                    }

                    // The guard keeps repeated SetCheckBox or SetElement calls for the same cell
                    // from stacking handlers. The handler captures key, so it always acts on this
                    // cell.
                    if (!_cells[key]._ClickAttached)
                    {
                    _cells[key]._ClickAttached = true;
                    _cells[key]._Cell.Click += (o, e) =>
                    {
                        // Exclusive mode: tapping an unchecked cell clears every cell in the grid,
                        // checks this one and sets the count to 1. Tapping the checked cell
                        // unchecks it only when countChecked is already 0; otherwise the selection
                        // stays.
                        if (MutualExclusionChecked)
                        {
                            if (_cells[key]._CheckBox.Checked)
                            {
                                if (countChecked == 0)
                                {
                                    _cells[key]._CheckBox.Checked = false;
                                    countChecked = 0;
                                }
                            }
                            else
                            {
                                // Walks every key of the current grid size, relying on each of
                                // those cells existing in _cells.
                                for (int _row = 0; _row < _numRows; _row++)
                                {
                                    for (int _col = 0; _col < _numCols; _col++)
                                    {
                                        _cells[_row + "|" + _col]._CheckBox.Checked = false;
                                    }
                                }

                                _cells[key]._CheckBox.Checked = true;
                                countChecked = 1;
                            }
                        }
                        else
                        {
                            // PerformClick toggles the box, so the count follows its new state. If
                            // that drops below minSelectedChecked, the box is toggled back and the
                            // count restored: with a minimum of 1 and one box checked, tapping it
                            // leaves it checked and countChecked at 1.
                            _cells[key]._CheckBox.PerformClick();
                            if (_cells[key]._CheckBox.Checked)
                            {
                                countChecked++;
                            }
                            else
                            {
                                countChecked--;
                            }

                            if (countChecked < minSelectedChecked)
                            {
                                _cells[key]._CheckBox.PerformClick();
                                countChecked++;
                            }
                        }
                    };
                    }
                }
            }
            else
            {
                // The cell stays in the grid; GetChechBox then returns null because the box is
                // Gone.
                _cells[key]._Cell.Clickable = false;
                _cells[key]._CheckBox.Visibility = ViewStates.Gone;
            }
        }
        /// <summary>
        /// Each null part is hidden, and a hidden part makes the matching getter return null. The
        /// check box value goes to SetCheckBox under its rules.
        /// </summary>
        public void SetElement(int row, int col, string title, string body, Bitmap image, bool? chechBox, bool checkManually = false)
        {
            string key = row + "|" + col;

            if (title != null)
            {
                _cells[key]._Title.Text = title;
            }
            else
            {
                _cells[key]._Title.Visibility = ViewStates.Gone;
            }

            if (body != null)
            {
                _cells[key]._Body.Text = body;
            }
            else
            {
                _cells[key]._Body.Visibility = ViewStates.Gone;
            }

            if (image != null)
            {
                _cells[key]._Image.SetImageBitmap(image);
            }
            else
            {
                _cells[key]._Image.Visibility = ViewStates.Gone;
            }

            SetCheckBox(row, col, chechBox, checkManually);
        }
        /// <summary>
        /// Same as the Bitmap overload, but the image is a drawable resource id and 0 means no
        /// image.
        /// </summary>
        public void SetElement(int row, int col, string title, string body, int image, bool? chechBox, bool checkManually = false)
        {
            string key = row + "|" + col;
            if (title != null)
            {
                _cells[key]._Title.Text = title;
            }
            else
            {
                _cells[key]._Title.Visibility = ViewStates.Gone;
            }

            if (body != null)
            {
                _cells[key]._Body.Text = body;
            }
            else
            {
                _cells[key]._Body.Visibility = ViewStates.Gone;
            }

            if (image != 0)
            {
                _cells[key]._Image.SetImageResource(image);
            }
            else
            {
                _cells[key]._Image.Visibility = ViewStates.Gone;
            }

            SetCheckBox(row, col, chechBox, checkManually);
        }
        /// <summary>
        /// Switches the title, or the body when isTitle is false, to SansSerif bold or normal.
        /// </summary>
        public void SetTextBold(int row, int col, bool isBold = true, bool isTitle = true)
        {
            string key = row + "|" + col;
            if (isTitle)
            {
                if (isBold)
                {
                    _cells[key]._Title.SetTypeface(Typeface.SansSerif, Android.Graphics.TypefaceStyle.Bold);
                }
                else
                {
                    _cells[key]._Title.SetTypeface(Typeface.SansSerif, Android.Graphics.TypefaceStyle.Normal);
                }
            }
            else
            {
                if (isBold)
                {
                    _cells[key]._Body.SetTypeface(Typeface.SansSerif, Android.Graphics.TypefaceStyle.Bold);
                }
                else
                {
                    _cells[key]._Body.SetTypeface(Typeface.SansSerif, Android.Graphics.TypefaceStyle.Normal);
                }
            }
        }

        /// <summary>
        /// The bounds test runs before the lookup because &amp;&amp; stops at the first false part,
        /// so a row or column at or past the grid size returns null instead of throwing. A title
        /// hidden by a null value also returns null.
        /// </summary>
        public string GetTitle(int row, int col)
        {
            string key = row + "|" + col;
            if (row < _numRows && col < _numCols && _cells[key]._Title.Visibility == ViewStates.Visible)
            {
                return _cells[key]._Title.Text;
            }
            return null;
        }
        /// <summary>
        /// Same bounds and visibility rule as GetTitle, applied to the body text.
        /// </summary>
        public string GetBody(int row, int col)
        {
            string key = row + "|" + col;
            if (row < _numRows && col < _numCols && _cells[key]._Body.Visibility == ViewStates.Visible)
            {
                return _cells[key]._Body.Text;
            }
            return null;
        }
        public Bitmap GetImage(int row, int col)
        {
            string key = row + "|" + col;
            if (row < _numRows && col < _numCols && _cells[key]._Image.Visibility == ViewStates.Visible)
            {
                  // The drawable is cast to BitmapDrawable to get the Bitmap back.
                  return ((BitmapDrawable)_cells[key]._Image.Drawable).Bitmap;
            }
            return null;
        }
        /// <summary>
        /// Returns null when the box is hidden, which SetCheckBox does for a null value, so callers
        /// can tell "no box" from "unchecked".
        /// </summary>
        public bool? GetChechBox(int row, int col)
        {
            string key = row + "|" + col;
            if (row < _numRows && col < _numCols && _cells[key]._CheckBox.Visibility == ViewStates.Visible)
            {
                return _cells[key]._CheckBox.Checked;
            }
            return null;
        }
        /// <summary>
        /// Pads the inner row of body, image and check box of one cell; the values are in dp.
        /// </summary>
        public void SetRowPadding(int row, int col, int left, int top, int right, int bottom)
        {
            string key = row + "|" + col;
            _cells[key]._Cell.SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }
        /// <summary>
        /// Pads the title, or the body when isTitle is false; the values are in dp.
        /// </summary>
        public void SetElementPadding(int row, int col, int left, int top, int right, int bottom, bool isTitle = true)
        {
            string key = row + "|" + col;
            if (isTitle)
            {
                _cells[key]._Title.SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
            }
            else
            {
                _cells[key]._Body.SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
            }
        }

    }
}
