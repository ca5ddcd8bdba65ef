/*
 * Builds a text grid of rows and columns in which every cell stacks or lines up a bold title and a
 * normal body, followed by a grey separator line. Init must run first: it places an empty
 * TableLayout and the separator into the inflated layout. SetTableSize then creates the rows and a
 * MyCell per position, and files each cell in a dictionary under a "row|col" key. Every other cell
 * method looks cells up by that key, so it can only be called after SetTableSize.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Rides.Constants;

namespace Briteria.Resources.UserControls 
{
    /// <summary>
    /// Holds one cell's views: a LinearLayout that owns a title TextView and a body TextView.
    /// </summary>
    internal class MyCell
    {
        public LinearLayout _Cell;
        public TextView _Title { get; set; }
        public TextView _Body { get; set; }

        /// <summary>
        /// With isVertical the title sits above the body and each fills the cell's width. Otherwise
        /// they sit side by side, each as wide as its text and as tall as the cell.
        /// </summary>
        public MyCell(Context context, bool isVertical)
        {
            _Cell = new LinearLayout(context);
            LinearLayout.LayoutParams tableRowParams;
            if (isVertical)
            {
                tableRowParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                _Cell.Orientation = Orientation.Vertical;
            }
            else
            {
                tableRowParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent);
                _Cell.Orientation = Orientation.Horizontal;
            }

            _Title = new TextView(context);
            _Body = new TextView(context);
            // Starting styles are bold for the title and normal for the body. SetTextStyleTitle,
            // SetTextStyleBody and SetTextBold can replace them later.
            _Title.SetTextAppearance(context, Resource.Style.TextBold);
            _Body.SetTextAppearance(context, Resource.Style.TextNormal);
            _Cell.AddView(_Title, tableRowParams);
            _Cell.AddView(_Body, tableRowParams);
        }
    }


    internal class UGen_TableTextView : UserControl
    {
        TableLayout _TableViewText;
        int _numRows;
        int _numCols;
        /// <summary>
        /// Keyed by "row|col", so row 2, column 3 is stored under "2|3". The indexer throws
        /// KeyNotFoundException for any position SetTableSize did not create.
        /// </summary>
        Dictionary<string, MyCell> _cells;
        View _Separator;

        public UGen_TableTextView(Context context)
            : base(context)
        {
        }

        protected override int ClientResourceId()
        {
            return Resource.Layout.Gen_TableTextView;
        }

        /// <summary>
        /// base.Init must run before _View is used here. The table is added to the inner
        /// LinearLayout before the separator, so the separator is drawn below the table.
        /// </summary>
        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);

            _Container = Resource.Id.Gen_TableTextView_lt;

            _TableViewText = new TableLayout(_Context);
            LinearLayout.LayoutParams tableCellLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            // Gives the table 10 dp margins on the left and right and none above or below.
            tableCellLayoutParams.SetMargins(ConvertDpToPixels(10), ConvertDpToPixels(0), ConvertDpToPixels(10), ConvertDpToPixels(0));
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_TableTextView).AddView(_TableViewText, tableCellLayoutParams);


            LinearLayout.LayoutParams horizontalSpacerLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, ConvertDpToPixels(2));
            horizontalSpacerLayoutParams.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));
            _Separator = new View(_Context);
            // Opaque mid-grey. SetSeparatorColor can replace it with a color resource.
            _Separator.SetBackgroundColor(new Color(153, 153, 153, 255));
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_TableTextView).AddView(_Separator, horizontalSpacerLayoutParams);
        }

        public void SetSeparatorSize(double height = 0, double width = 0)
        {
            if (height == 0 && width == 0)
                _Separator.Visibility = ViewStates.Gone;
            else
            {
                _Separator.Visibility = ViewStates.Visible;
                LinearLayout.LayoutParams separatorLayoutParams;
                if (width == 0)
                    separatorLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, ConvertDpToPixels(height));
                else if (height == 0)
                    separatorLayoutParams = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(1));
                else
                    separatorLayoutParams = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(height));
                separatorLayoutParams.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));
                separatorLayoutParams.Gravity = GravityFlags.CenterHorizontal;
                _Separator.LayoutParameters = separatorLayoutParams;
            }
        }


        public void SetSeparatorColor(int resourceColor)
        {
            _Separator.SetBackgroundResource(resourceColor);
        }

        /// <summary>
        /// Builds numRows TableRows, each with numCols cells, and rebuilds the key lookup from
        /// scratch. A 2 by 3 call creates keys "0|0" through "1|2", six cells in all.
        /// </summary>
        public void SetTableSize(int numRows, int numCols, bool isVertical = true)
        {
            _numRows = numRows;
            _numCols = numCols;
            _cells = new Dictionary<string, MyCell>();

            TableRow.LayoutParams tableRowParams;
            // In the vertical layout each cell gets weight 1, so the cells share the row's spare
            // width evenly. In the horizontal layout they get no weight and are only as wide as
            // their content.
            if (isVertical)
                tableRowParams = new TableRow.LayoutParams(TableRow.LayoutParams.WrapContent, TableRow.LayoutParams.WrapContent, 1f);
            else
                tableRowParams = new TableRow.LayoutParams(TableRow.LayoutParams.WrapContent, TableRow.LayoutParams.WrapContent);
                
            TableRow.LayoutParams tableLayoutParams = new TableRow.LayoutParams(TableRow.LayoutParams.MatchParent, TableRow.LayoutParams.WrapContent, 1f);

            for (int i = 0; i < numRows; i++)
            {
                TableRow tableRow = new TableRow(_Context);
                for (int j = 0; j < numCols; j++)
                {
                    MyCell cell = new MyCell(_Context, isVertical);
                    _cells.Add(string.Format("{0}|{1}", i, j), cell);
                    tableRow.AddView(cell._Cell, tableRowParams);
                }
                _TableViewText.AddView(tableRow, tableLayoutParams);
            }
        }

        public void SetColSpan(int row, int col, int span)
        {

        }

        /// <summary>
        /// textStyle is a style resource id applied with SetTextAppearance, as MyCell does for its
        /// starting styles.
        /// </summary>
        public void SetTextStyleTitle(int row, int col, int textStyle)
        {
            _cells[string.Format("{0}|{1}", row, col)]._Title.SetTextAppearance(_Context, textStyle);
        }

        public void SetTextStyleBody(int row, int col, int textStyle)
        {
           _cells[string.Format("{0}|{1}", row, col)]._Body.SetTextAppearance(_Context, textStyle);
        }

        /// <summary>
        /// A null title or body hides that view with Gone rather than clearing its text. The hint
        /// is only applied when a body is given. Setting text does not change visibility, so a view
        /// hidden by an earlier null stays hidden.
        /// </summary>
        public void SetElement(int row, int col, string title, string body, string hint = null)
        {
            if (title != null)
                _cells[string.Format("{0}|{1}", row, col)]._Title.Text = title;
            else
                _cells[string.Format("{0}|{1}", row, col)]._Title.Visibility = ViewStates.Gone;

            if (body != null)
            {
                _cells[string.Format("{0}|{1}", row, col)]._Body.Text = body;
                _cells[string.Format("{0}|{1}", row, col)]._Body.Hint = hint;
            }
            else
                _cells[string.Format("{0}|{1}", row, col)]._Body.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Sets SansSerif bold or normal on the title, or on the body when isTitle is false. This
        /// replaces any typeface that a text appearance set.
        /// </summary>
        public void SetTextBold(int row, int col, bool isBold = true, bool isTitle = true)
        {
            if (isTitle)
            {
                if (isBold)
                    _cells[string.Format("{0}|{1}", row, col)]._Title.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Bold);
                else
                    _cells[string.Format("{0}|{1}", row, col)]._Title.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Normal);

            }
            else
            {
                if (isBold)
                    _cells[string.Format("{0}|{1}", row, col)]._Body.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Bold);
                else
                    _cells[string.Format("{0}|{1}", row, col)]._Body.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Normal);
            }
        }


        public string GetTitle(int row, int col)
        {
            // The bounds check runs first and short-circuits, so a row or column at or past the
            // table size returns null without a dictionary lookup: in a 2 by 3 table, GetTitle(2,
            // 0) returns null. A title hidden by SetElement also returns null.
            if (row < _numRows && col < _numCols && _cells[string.Format("{0}|{1}", row, col)]._Title.Visibility == ViewStates.Visible)
                return _cells[string.Format("{0}|{1}", row, col)]._Title.Text;
            else
                return null;
        }

        public string GetBody(int row, int col)
        {
            // Same rules as GetTitle, but for the body view.
            if (row < _numRows && col < _numCols && _cells[string.Format("{0}|{1}", row, col)]._Body.Visibility == ViewStates.Visible)
                return _cells[string.Format("{0}|{1}", row, col)]._Body.Text;
            else
                return null;
        }


        /// <summary>
        /// Pads only the container of the given cell, not a whole row. All four values are in dp.
        /// </summary>
        public void SetRowPadding(int row, int col, int left, int top, int right, int bottom)
        {
            _cells[string.Format("{0}|{1}", row, col)]._Cell.SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }

        /// <summary>
        /// Pads the title view, or the body view when isTitle is false. Values are in dp.
        /// </summary>
        public void SetElementPadding(int row, int col, int left, int top, int right, int bottom, bool isTitle = true)
        {
            if(isTitle)
                _cells[string.Format("{0}|{1}", row, col)]._Title.SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
            else
                _cells[string.Format("{0}|{1}", row, col)]._Body.SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }

    }
}
