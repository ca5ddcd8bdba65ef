/*
 * Builds a grid of selectable entries followed by a separator, in the list container of the
 * inflated layout. Each entry is a title above a row holding body text, a small image and a
 * checkbox. Init creates the table and separator and resets the counters. SetTableSize fills the
 * table and keys each cell as "row|col" in a dictionary that every per-cell method indexes
 * directly, so a missing key throws. SetCheckBox sets a box's state, keeps countChecked in step
 * and attaches one click handler per cell; that handler enforces either single selection or a
 * minimum number of checked boxes. The checkboxes take no taps themselves; taps go to the row that
 * holds them.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Widget;
using Android.Util;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Briteria.UserInterface.UserControls
{
    class UGen_TableCheckBox : UserControl
    {
        TableLayout _TableItems;
        View _Separator;

        int _numRows;
        int _numCols;

        /// <summary>
        /// Number of cells created by SetTableSize since the last Init. SetAllCheck copies this
        /// value into countChecked.
        /// </summary>
        int countElement;
        /// <summary>
        /// Running count of checked boxes. SetCheckBox and the click handler adjust it, but it is
        /// never recounted from the boxes. SetAllCheck and the clamps in SetCheckBox set it
        /// directly.
        /// </summary>
        int countChecked = 0;
        /// <summary>
        /// Lowest count the click handler lets the user reach when exclusion is off.
        /// </summary>
        int minSelectedChecked;

        /// <summary>
        /// One entry: _CellGroup holds the title and the horizontal _Cell row of body, image and
        /// checkbox. _ClickAttached records that SetCheckBox has already hooked the row's click
        /// handler.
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

                _CellGroup = new LinearLayout(context);

                LinearLayout.LayoutParams oCellGroupParams;

                // Vertical puts the title above the row, each spanning the width with equal
                // weight. Horizontal places them side by side at natural size.
                if (isVertical)
                {
                    oCellGroupParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent, 1.0f);
                    _CellGroup.Orientation = Orientation.Vertical;
                }
                else
                {
                    oCellGroupParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);

                    _CellGroup.Orientation = Orientation.Horizontal;
                }

                LinearLayout.LayoutParams lP = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);

                lP.Gravity = GravityFlags.CenterVertical;

                // The image is 20 dp square and the checkbox 35 by 30 dp, both converted by
                // density and centered vertically in the row.
                LinearLayout.LayoutParams lPImage = new LinearLayout.LayoutParams((int)(20 * context.Resources.DisplayMetrics.Density), (int)(20 * context.Resources.DisplayMetrics.Density));
                lPImage.Gravity = GravityFlags.CenterVertical;

                LinearLayout.LayoutParams lPCB = new LinearLayout.LayoutParams((int)(35 * context.Resources.DisplayMetrics.Density), (int)(30 * context.Resources.DisplayMetrics.Density));
                lPCB.Gravity = GravityFlags.CenterVertical;

                _Cell = new LinearLayout(context);
                _Cell.Orientation = Orientation.Horizontal;

                _Title = new TextView(context);

                _Body = new TextView(context);

                _Image = new ImageView(context);

                _CheckBox = new CheckBox(context);

                _Title.SetTextAppearance(context, Resource.Style.LabelDefaultBold);
                _Body.SetTextAppearance(context, Resource.Style.LabelDefault);
                // The box ignores direct taps. Its state changes only through code and the row's
                // click handler.
                _CheckBox.Clickable = false;

                _Cell.AddView(_Body, lP);
                _Cell.AddView(_Image, lPImage);
                _Cell.AddView(_CheckBox, lPCB);

                _CellGroup.AddView(_Title, oCellGroupParams);
                _CellGroup.AddView(_Cell, oCellGroupParams);
            }

        }

        //Structure to save different elements in the checkbox
        Dictionary<string, MyCell> _cells;




        public UGen_TableCheckBox(Context context) : base(context)
        {
            
        }
        /// <summary>
        /// Reuses the table-of-buttons layout, which supplies the clientFrame and viewList ids that
        /// Init looks up.
        /// </summary>
        protected override int ClientResourceId()
        {
            return Resource.Layout.UGen_TableButtons;
        }

        /// <summary>
        /// Negative values become 0.
        /// </summary>
        public int MinSelectedChecked
        {
            get => minSelectedChecked;
            set
            {
                if (value < 0)
                {
                    minSelectedChecked = 0;
                }
                else if (MinSelectedChecked > countElement)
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
        /// The click handler reads this at click time, so it can be switched after handlers are
        /// attached. Init resets it to false.
        /// </summary>
        public bool MutualExclusionChecked { get; set; }

        /// <summary>
        /// Resets both counters and exclusion, then adds the table and a 2 dp gray separator to the
        /// list container in that order.
        /// </summary>
        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);
            _containerResourceId = Resource.Id.clientFrame;

            countChecked = 0;
            countElement = 0;
            MutualExclusionChecked = false;

            _TableItems = new TableLayout(_context);
            var tParams = new LinearLayout.LayoutParams(FilledParams, WrapParams);
            tParams.SetMargins(ConvertDpToPixels(10), ConvertDpToPixels(0), ConvertDpToPixels(10), ConvertDpToPixels(0));
            View.FindViewById<LinearLayout>(Resource.Id.viewList).AddView(_TableItems, tParams);

            var separatorParams = new LinearLayout.LayoutParams(FilledParams, ConvertDpToPixels(2));
            separatorParams.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));

            _Separator = new View(_context);
            _Separator.SetBackgroundColor(new Color(153, 153, 153, 255));

            View.FindViewById<LinearLayout>(Resource.Id.viewList).AddView(_Separator, separatorParams);
        }

        /// <summary>
        /// Both zero hides the separator. Width 0 gives a full-width line height dp tall. Height 0
        /// gives a line width dp wide and 1 dp tall. Otherwise the line is width by height dp. For
        /// example, (2, 0) is a full-width 2 dp bar and (2, 40) a 40 by 2 dp bar, centered with 4
        /// dp side margins.
        /// </summary>
        public void SetSeparatorSize(double height = 0, double width = 0)
        {
            if (height == 0 && width == 0)
            {
                _Separator.Visibility = ViewStates.Gone;
                return;
            }

            _Separator.Visibility = ViewStates.Visible;

            LinearLayout.LayoutParams separatorParams;

            if (width == 0)
            {
                separatorParams = new LinearLayout.LayoutParams(FilledParams, ConvertDpToPixels(height));
            }
            else if(height == 0)
            {
                separatorParams = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(1));
            }

            else
            {
                separatorParams = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(height));
            }

            separatorParams.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));
            separatorParams.Gravity = GravityFlags.CenterHorizontal;
            _Separator.LayoutParameters = separatorParams;
        }


        /// <summary>
        /// Must follow Init. Each cell is stored under "row|col", such as "1|2" for row 1, column
        /// 2. Each cell adds one to countElement, which is not reset here.
        /// </summary>
        public void SetTableSize(int numRows, int numCols, bool isVertical=true)
        {
            _numRows = numRows;
            _numCols = numCols;

            _cells = new Dictionary<string, MyCell>();


            TableRow.LayoutParams oItemsParams;

            // Vertical cells carry weight 1, so columns share the row width. Horizontal cells keep
            // their natural width.
            if (isVertical)
            {
                oItemsParams = new TableRow.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent, 1.0f);
            }

            else
            {
                oItemsParams = new TableRow.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            }


            var rowParams = new TableRow.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent, 1.0f);

            for (int row = 0; row < numRows; row++)
            {
                TableRow tableRow = new TableRow(_context);

                for (int col = 0; col < numCols; col++)
                {
                    MyCell cell = new MyCell(_context, isVertical);
                    _cells.Add($"{row}|{col}", cell);
                    tableRow.AddView(cell._CellGroup, oItemsParams);

                    countElement++;
                    
                }

                _TableItems.AddView(tableRow, rowParams);

            }
        }

        public void SetColSpan(int row, int col, int span)
        {
        }

        /// <summary>
        /// Sets only the counter to the number of cells; no checkbox changes state.
        /// </summary>
        public void SetAllCheck()
        {
            countChecked = countElement;
        }

        
        /// <summary>
        /// A null state hides the checkbox. Otherwise the box takes the given state. With
        /// checkManually true nothing else happens, so the counter, clickability and handlers stay
        /// as they were.
        /// </summary>
        public void SetCheckBox(int row, int col, bool? chechBox = false, bool checkManually = false)
        {

            var cell = _cells[$"{row}|{col}"];

            if(chechBox != null)
            {
                bool wasChecked = cell._CheckBox.Checked;
                cell._CheckBox.Checked = chechBox ?? false;

                if (!checkManually)
                {
                    cell._Cell.Clickable = true;
                    

                    // The counter moves only on a real change, so checking an already checked box
                    // leaves the count as it is.
                    if(cell._CheckBox.Checked && !wasChecked)
                    {
                        countChecked++;
                    }
                    else if(!cell._CheckBox.Checked && wasChecked)
                    {
                        countChecked--;
                    }

                    // Clamps the counter up to the minimum and, under exclusion, down to 1. The
                    // boxes themselves are not changed.
                    if(countChecked < MinSelectedChecked)
                    {
                        countChecked = MinSelectedChecked;
                    }

                    if(MutualExclusionChecked && countChecked>1)
                    {
                        countChecked = 1;
                    }


                    // _ClickAttached keeps repeated calls from stacking handlers on the same row.
                    if (!cell._ClickAttached)
                    {
                    cell._ClickAttached = true;
                    cell._Cell.Click += (o, e) =>
                    {
                        // Exclusive mode acts like a radio group. Tapping an unchecked row clears
                        // every box in the grid, checks this one and sets the count to 1. Tapping
                        // the checked row clears it only when the counter reads 0; otherwise it
                        // stays checked.
                        if(MutualExclusionChecked)
                        {

                            if (cell._CheckBox.Checked == true)
                            {
                                if (countChecked == 0)
                                {
                                    cell._CheckBox.Checked = false;
                                    countChecked = 0;
                                }
                     
                            }
                            else
                            {
                                for (int i = 0; i < _numRows; i++)
                                {
                                    for (int j = 0; j < _numCols; j++)
                                    {
                                        _cells[$"{i}|{j}"]._CheckBox.Checked = false;
                                    }
                                }
                                cell._CheckBox.Checked = true;
                                countChecked = 1;
                            }

                        }
                        else
                        {
                        // PerformClick toggles the box, then the counter follows the new state. If
                        // the count drops below the minimum, the box is toggled back and the count
                        // restored. For example, with a minimum of 1 and one box checked, tapping
                        // that box leaves it checked and the count at 1.
                        cell._CheckBox.PerformClick();

                            if (cell._CheckBox.Checked == true)
                            {
                                countChecked++;
                            }
                            else
                            {
                                countChecked--;
                            }

                            if (countChecked < minSelectedChecked)
                            {
                                cell._CheckBox.PerformClick();
                                countChecked++;
                            }
                        }
                    };
                    }

                }
            }

            else
            {
                // Hides the box and makes the row ignore taps. The title, body and image stay as
                // they are.
                cell._Cell.Clickable = false;
                cell._CheckBox.Visibility = ViewStates.Gone;
            }
        }

		/// <summary>
		/// A null title, body or image hides that view, and no branch shows a hidden view again.
		/// The bitmap is shown as given, without scaling. The checkbox is then set through
		/// SetCheckBox with the same arguments.
		/// </summary>
		public void SetElement(int row, int col, string title, string body, Bitmap image, bool? chechBox, bool checkManually = false)
		{
            var cell = _cells[$"{row}|{col}"];

			if(title != null)
			{
                cell._Title.Text = title;
			}

			else
			{
                cell._Title.Visibility = ViewStates.Gone;
			}

			if(body != null)
			{
                cell._Body.Text = body;
			}

			else
			{
                cell._Body.Visibility = ViewStates.Gone;
			}

			if(image != null)
			{
                cell._Image.SetImageBitmap(image);
			}

			else
			{
                cell._Image.Visibility = ViewStates.Gone;
			}
            SetCheckBox(row, col, chechBox, checkManually);
        }

		/// <summary>
		/// Same as the bitmap overload, except that an image resource id of 0 hides the image.
		/// </summary>
		public void SetElement(int row, int col, string title, string body, int image, bool? chechBox, bool checkManually = false)
		{

            var cell = _cells[$"{row}|{col}"];

            if (title != null)
            {
                cell._Title.Text = title;
            }

            else
            {
                cell._Title.Visibility = ViewStates.Gone;
            }

            if (body != null)
            {
                cell._Body.Text = body;
            }

            else
            {
                cell._Body.Visibility = ViewStates.Gone;
            }

            if (image != 0)
            {
                cell._Image.SetImageResource(image);
            }

            else
            {
                cell._Image.Visibility = ViewStates.Gone;
            }

            SetCheckBox(row, col, chechBox, checkManually);
        }

		/// <summary>
		/// isTitle picks the title or the body. The font becomes sans-serif in bold or normal
		/// weight.
		/// </summary>
		public void SetTextBold(int row, int col, bool isBold=true, bool isTitle=true)
		{
            var cell = _cells[$"{row}|{col}"];
            if (isTitle)
			{
				if(isBold)
				{
                    cell._Title.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Bold);
				}
				else
				{
                    cell._Title.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Normal);
				}
			}
			else
			{
                if (isBold)
                {
                    cell._Body.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Bold);
                }
                else
                {
                    cell._Body.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Normal);
                }
            }
		}

        /// <summary>
        /// The bounds test runs first, so a row or column at or past the grid size returns null
        /// without touching the dictionary. A hidden title also gives null.
        /// </summary>
        public string GetTitle(int row, int col)
        {
            if (row >= _numRows || col >= _numCols || _cells[$"{row}|{col}"]._Title.Visibility != ViewStates.Visible)
            {
                return null;
            }
            else
            {
                return _cells[$"{row}|{col}"]._Title.Text;
            }
        }
        public string GetBody(int row, int col)
        {
            if (row >= _numRows || col >= _numCols || _cells[$"{row}|{col}"]._Body.Visibility != ViewStates.Visible)
            {
                return null;
            }
            else
            {
                return _cells[$"{row}|{col}"]._Body.Text;
            }
        }
        /// <summary>
        /// Returns the bitmap behind the shown image by casting its drawable to BitmapDrawable.
        /// </summary>
        public Bitmap GetImage(int row, int col)
        {
            if (row >= _numRows || col >= _numCols || _cells[$"{row}|{col}"]._Image.Visibility != ViewStates.Visible)
            {
                return null;
            }
            else
            {
                return ((BitmapDrawable)_cells[$"{row}|{col}"]._Image.Drawable).Bitmap;
            }
        }
        /// <summary>
        /// Null means the checkbox was hidden through a null state; otherwise the result is its
        /// current check state.
        /// </summary>
        public bool? GetChechBox(int row, int col)
        {
            var cell = _cells[$"{row}|{col}"];
            if (row >= _numRows || col >= _numCols || cell._CheckBox.Visibility != ViewStates.Visible)
            {
                return null;
            }
            else
            {
                return cell._CheckBox.Checked;
            }
        }

		/// <summary>
		/// Pads only the body, image and checkbox row, not the title. Values are in dp.
		/// </summary>
		public void SetRowPadding(int row, int col, int left, int top, int right, int bottom)
		{
            var cell = _cells[$"{row}|{col}"];
            cell._Cell.SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
		}

		/// <summary>
		/// isTitle picks the title or the body for the dp padding.
		/// </summary>
		public void SetElementPadding(int row, int col, int left, int top, int right, int bottom, bool isTitle=true)
		{
            var cell = _cells[$"{row}|{col}"];
            if (isTitle)
			{
                cell._Title.SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
			}
			else
			{
                cell._Body.SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
			}
		}
	}
}
