/*
 * Builds a titled grid of cells under a horizontal separator, where each cell stacks an image with
 * an optional number badge above a body text. Init creates the title, the TableLayout and the
 * separator and adds them in that order to the main layout of the inflated view. SetTableSize must
 * run next: it fills the grid and the _cells dictionary keyed "row|col" (row 1, column 2 gives
 * "1|2"). Every per-cell setter and getter looks cells up by that key, so calling them before
 * SetTableSize, or with a pair outside the grid, fails at the lookup.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Briteria.Resources.UserControls
{
    class UGen_TableButtons : UserControl
    {
        /// <summary>
        /// Public so callers can style the title directly; GetTitle reads it back only while it is
        /// visible.
        /// </summary>
        public TextView _Title;
        TableLayout _TableItems;
        int _numRows, _numCols;
        View _Separator;
        /// <summary>
        /// Filled only by SetTableSize and null until then. Keys use the same "{0}|{1}" format that
        /// every accessor rebuilds, so the format must stay identical everywhere.
        /// </summary>
        Dictionary<string, MyCell> _cells;

        public UGen_TableButtons(Context context) : base(context) { }

        protected override int ClientResourceId()
        {
            return Resource.Layout.UTableButtons;
        }

        /// <summary>
        /// Assumes base.Init has set _View, because the three FindViewById calls below need the
        /// inflated layout.
        /// </summary>
        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);

            _Container = Resource.Id.UTableButtons_Container;

            _Title = new TextView(_Context);
            _Title.SetTextAppearance(_Context, Resource.Style.Text_Header2_Bold);
            LinearLayout.LayoutParams titleParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            // The title and the table get the same 10 dp side margins, so their left edges line
            // up.
            titleParams.SetMargins(ConvertDpToPixels(10), ConvertDpToPixels(0), ConvertDpToPixels(10), ConvertDpToPixels(0));
            _View.FindViewById<LinearLayout>(Resource.Id.UTableButtons_MainLayout).AddView(_Title, titleParams);

            _TableItems = new TableLayout(_Context);
            LinearLayout.LayoutParams itemsParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            itemsParams.SetMargins(ConvertDpToPixels(10), ConvertDpToPixels(0), ConvertDpToPixels(10), ConvertDpToPixels(0));
            _View.FindViewById<LinearLayout>(Resource.Id.UTableButtons_MainLayout).AddView(_TableItems, itemsParams);

            // The default separator is a 2 dp tall line across the full width, inset 4 dp left and
            // right. SetSeparatorSize replaces these parameters later.
            LinearLayout.LayoutParams separatorParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, ConvertDpToPixels(2));
            separatorParams.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));

            _Separator = new View(_Context);
            _Separator.SetBackgroundColor(Color.Rgb(153, 153, 153));
            _View.FindViewById<LinearLayout>(Resource.Id.UTableButtons_MainLayout).AddView(_Separator, separatorParams);
        }

        /// <summary>
        /// Both sizes at zero hide the separator with Gone, so it takes no space. A nonzero height
        /// wins over width and gives a full-width bar of that height. Passing width alone gives a 1
        /// dp tall bar of that width, centred, for example width 50 gives a 50 dp by 1 dp line.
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
            if (height != 0)
            {
                separatorParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, ConvertDpToPixels(height));
            }
            else if (width != 0)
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
        /// Takes a resource id, not an ARGB value, because it calls SetBackgroundResource.
        /// </summary>
        public void SetSeparatorColor(int resourceColor)
        {
            _Separator.SetBackgroundResource(resourceColor);
        }

        /// <summary>
        /// Creates numRows TableRows with numCols cells each and registers each cell in a new
        /// _cells dictionary. Rows are appended to _TableItems, so rows built by an earlier call
        /// stay on screen, while only the newest cells can be addressed through _cells.
        /// </summary>
        public void SetTableSize(int numRows, int numCols)
        {
            _numRows = numRows;
            _numCols = numCols;
            _cells = new Dictionary<string, MyCell>();

            // A width of 0 with weight 1 shares each row's width equally among its cells, so 3
            // columns each get one third less the 1 dp margins.
            TableRow.LayoutParams CellParams = new TableRow.LayoutParams(0, LinearLayout.LayoutParams.WrapContent, 1);
            CellParams.SetMargins(ConvertDpToPixels(1), ConvertDpToPixels(1), ConvertDpToPixels(1), ConvertDpToPixels(1));

            TableRow.LayoutParams RowParams = new TableRow.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent, 1);
            for (int rows = 0; rows < numRows; rows++)
            {
                TableRow row = new TableRow(_Context);

                for (int cols = 0; cols < numCols; cols++)
                {
                    MyCell tableCell = new MyCell(_Context);
                    _cells.Add(string.Format("{0}|{1}", rows, cols), tableCell);
                    row.AddView(tableCell._Cell, CellParams);
                }

                _TableItems.AddView(row, RowParams);
            }
        }

        public void SetColSpan(int row, int col, int span)
        {
        }

        /// <summary>
        /// A null title hides the title view with Gone. Once hidden, a later non-null title sets
        /// the text but does not make the view visible again.
        /// </summary>
        public void SetTitle(string title)
        {
            if (title != null)
                _Title.Text = title;
            else
                _Title.Visibility = ViewStates.Gone;
        }

        public void SetTitleBold(bool isBold = true)
        {
            if (isBold)
                _Title.SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
            else
                _Title.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
        }

        /// <summary>
        /// The badge appears only when imageNumber parses to a nonzero integer or equals "+". For
        /// example "3" or "+" sets the colorBackground drawable, shows the text and makes the image
        /// clickable. "0", null or "abc" only switch the cell to the transparent drawable and leave
        /// the earlier badge text unchanged.
        /// </summary>
        public void SetImageNumber(int row, int col, string imageNumber = "0", int colorBackground = Resource.Drawable.IconCircleBlack)
        {
            int iResult;
            if ((Int32.TryParse(imageNumber, out iResult) && iResult != 0) || imageNumber == "+")
            {
                _cells[string.Format("{0}|{1}", row, col)]._Cell.SetBackgroundResource(colorBackground);
                _cells[string.Format("{0}|{1}", row, col)]._ImageNumber.Text = imageNumber;
                _cells[string.Format("{0}|{1}", row, col)]._Image.Clickable = true;
            }
            else
            {
                _cells[string.Format("{0}|{1}", row, col)]._Cell.SetBackgroundResource(Resource.Drawable.IconCircleBlackTransparent);
            }
        }

        /// <summary>
        /// Runs the plain overload first, then uses the same test to attach a click handler that
        /// forwards to imageContainer. Handlers are added on every qualifying call and never
        /// removed, so calling this twice for one cell runs PerformClick twice per tap. A null
        /// imageContainer is checked when the tap happens, not here.
        /// </summary>
        public void SetImageNumber(int row, int col, string imageNumber, ImageView imageContainer, int colorBackground = Resource.Drawable.IconCircleBlack)
        {
            SetImageNumber(row, col, imageNumber, colorBackground);

            int iResult;
            if ((Int32.TryParse(imageNumber, out iResult) && iResult != 0) || imageNumber == "+")
            {
                _cells[string.Format("{0}|{1}", row, col)]._Image.Click += (object o, EventArgs e) => {
                        if (imageContainer != null)
                        {
                            imageContainer.PerformClick();
                        }
                    };
            }
        }

        /// <summary>
        /// An image of 0 hides the whole image container, including the badge. A nonzero id is
        /// stored in _ImageResource so that GetImage can return it. Neither branch makes a hidden
        /// container or body visible again.
        /// </summary>
        public void SetElement(int row, int col, int image, string body)
        {
            if (image != 0)
            {
                _cells[string.Format("{0}|{1}", row, col)]._ImageResource = image;
                _cells[string.Format("{0}|{1}", row, col)]._Image.SetImageResource(image);
            }
            else
            {
                _cells[string.Format("{0}|{1}", row, col)]._ImageContainer.Visibility = ViewStates.Gone;
            }

            if (body != null)
                _cells[string.Format("{0}|{1}", row, col)]._Body.Text = body;
            else
                _cells[string.Format("{0}|{1}", row, col)]._Body.Visibility = ViewStates.Gone;
        }

        public void SetElement(int row, int col, Bitmap image, string body)
        {
            if (image != null)
            {
                // The bitmap is scaled to 100 by 100 pixels, not dp, with filtering on, whatever
                // its size or aspect ratio.
                Bitmap scaled = Bitmap.CreateScaledBitmap(image, 100, 100, true);
                // A bitmap has no resource id, so GetImage returns 0 for this cell.
                _cells[string.Format("{0}|{1}", row, col)]._ImageResource = 0;
                _cells[string.Format("{0}|{1}", row, col)]._Image.SetImageBitmap(scaled);
            }
            else
            {
                _cells[string.Format("{0}|{1}", row, col)]._ImageContainer.Visibility = ViewStates.Gone;
            }

            if (body != null)
                _cells[string.Format("{0}|{1}", row, col)]._Body.Text = body;
            else
                _cells[string.Format("{0}|{1}", row, col)]._Body.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// The row and column only pass through the bounds check: the table-wide title is returned
        /// for any in-range pair while the title is visible.
        /// </summary>
        public string GetTitle(int row, int col)
        {
            if (row < _numRows && col < _numCols && _Title.Visibility == ViewStates.Visible)
            {
                return _Title.Text;
            }

            return null;
        }

        public string GetBody(int row, int col)
        {
            // Indices at or past the table size return null before the dictionary is read, because
            // && stops at the first false condition. A hidden body also returns null.
            if (row < _numRows && col < _numCols && _cells[string.Format("{0}|{1}", row, col)]._Body.Visibility == ViewStates.Visible)
            {
                return _cells[string.Format("{0}|{1}", row, col)]._Body.Text;
            }

            return null;
        }

        public int GetImage(int row, int col)
        {
            // This tests the ImageView's own visibility, not the container's. A cell whose
            // container was hidden still returns its stored _ImageResource, which is 0 unless a
            // resource id was set before.
            if (row < _numRows && col < _numCols && _cells[string.Format("{0}|{1}", row, col)]._Image.Visibility == ViewStates.Visible)
            {
                return _cells[string.Format("{0}|{1}", row, col)]._ImageResource;
            }

            return 0;
        }

        /// <summary>
        /// The padding is in dp and applies to the single cell given, despite the method name.
        /// </summary>
        public void SetRowPadding(int row, int col, int left, int top, int right, int bottom)
        {
            _cells[string.Format("{0}|{1}", row, col)]._Cell.SetPadding(
                ConvertDpToPixels(left),
                ConvertDpToPixels(top),
                ConvertDpToPixels(right),
                ConvertDpToPixels(bottom)
            );
        }

        /// <summary>
        /// Holds the views of one cell: a vertical LinearLayout with a 75 dp square RelativeLayout
        /// on top, where the image fills the square inside 15 dp margins and the number text sits
        /// in the top-right corner, and a body text below.
        /// </summary>
        private class MyCell
        {
            public ImageView _Image { get; set; }
            public TextView _ImageNumber { get; set; }
            public RelativeLayout _ImageContainer;
            public int _ImageResource;
            public LinearLayout _Cell;
            public TextView _Body { get; set; }

            public MyCell(Context context)
            {
                LinearLayout.LayoutParams cellParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent, 1);
                // The sizes are scaled by screen density here instead of ConvertDpToPixels,
                // because this nested class has no access to the outer instance. At density 2.0
                // the square is 150 px and each image margin is 30 px.
                LinearLayout.LayoutParams imageContainerParams = new LinearLayout.LayoutParams((int)(75 * context.Resources.DisplayMetrics.Density), (int)(75 * context.Resources.DisplayMetrics.Density));

                RelativeLayout.LayoutParams imageParams = new RelativeLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
                RelativeLayout.LayoutParams imageNumberParams = new RelativeLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);

                cellParams.Gravity = GravityFlags.Center;
                imageContainerParams.Gravity = GravityFlags.Center;
                imageParams.SetMargins((int)(15 * context.Resources.DisplayMetrics.Density), (int)(15 * context.Resources.DisplayMetrics.Density),
                    (int)(15 * context.Resources.DisplayMetrics.Density), (int)(15 * context.Resources.DisplayMetrics.Density));
                imageNumberParams.AddRule(LayoutRules.AlignParentTop);
                imageNumberParams.AddRule(LayoutRules.AlignParentRight);
                

                _Cell = new LinearLayout(context);
                _Cell.Orientation = Orientation.Vertical;

                _ImageContainer = new RelativeLayout(context);
                _Image = new ImageView(context);
                _ImageNumber = new TextView(context);
                _ImageNumber.SetTextAppearance(context, Resource.Style.Text_Header4_Bold);
                _ImageNumber.SetTextAppearance(context, Resource.Style.Text_Normal_Cursive);
                _ImageContainer.AddView(_Image, imageParams);
                _ImageContainer.AddView(_ImageNumber, imageNumberParams);

                _Body = new TextView(context);
                _Body.SetTextAppearance(context, Resource.Style.Text_Small);
                _Body.SetTextAppearance(context, Resource.Style.Text_Normal_Cursive);

                _Cell.AddView(_ImageContainer, imageContainerParams);
                _Cell.AddView(_Body, cellParams);
            }
        }
    }
}
