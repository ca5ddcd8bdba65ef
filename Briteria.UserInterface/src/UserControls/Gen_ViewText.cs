/*
 * Lays out a grid of equal-width cells, each a title stacked over a body, with a separator line
 * under the grid. Init builds the TableLayout and separator inside the inflated layout, and
 * SetTableSize creates the cells and stores them by a "row|col" key. The other methods style, fill
 * or read cells through that key, or loop over the whole grid. Per-cell calls need SetTableSize
 * first and a row and column inside the grid, or the dictionary lookup throws.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Briteria.UserInterface.UserControls
{
    internal class UGen_ViewText : UserControl
    {
        private TableLayout _TableViewText;
        private int _numRows;
        private int _numCols;
        /// <summary>
        /// Keyed "row|col", so "1|0" is row 1, column 0. It is rebuilt on every SetTableSize.
        /// </summary>
        private Dictionary<string, MyCell> _cells;
        private View _Separator;

        public UGen_ViewText(Context context) : base(context)
        {
        }

        protected override int ClientResourceId()
        {
            return Resource.Layout.UserControl_Gen_ViewText;
        }

        #region Init

        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);

            _containerResourceId = Resource.Id.Gen_ViewText_Container;

            _TableViewText = new TableLayout(_context);
            var clayoutParam = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            clayoutParam.SetMargins(ConvertDpToPixels(10), ConvertDpToPixels(0), ConvertDpToPixels(10), ConvertDpToPixels(0));
            View.FindViewById<LinearLayout>(Resource.Id.Gen_ViewText_Table).AddView(_TableViewText, clayoutParam);

            // The separator starts full width and 2 dp tall in the primary color. SetSeparatorSize
            // and SetSeparatorColor change it.
            var params1 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, ConvertDpToPixels(2));
            params1.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));

            _Separator = new View(_context);
            _Separator.SetBackgroundResource(Resource.Color.primary);
            View.FindViewById<LinearLayout>(Resource.Id.Gen_ViewText_Table).AddView(_Separator, params1);
        }

        #endregion Init

        /// <summary>
        /// Hides the parent layout passed to Init, so any other views in that parent disappear too.
        /// </summary>
        public void Hide()
        {
            ParentLayout.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Each call appends rows to the table while replacing the dictionary. Rows from an earlier
        /// call stay on screen but are no longer addressed.
        /// </summary>
        public void SetTableSize(int numRows, int numCols)
        {
            _numRows = numRows;
            _numCols = numCols;

            _cells = new Dictionary<string, MyCell>();

            // Width 0 with weight 1 gives every column an equal share of the row whatever its text
            // length, so four columns each get a quarter. -2 is WrapContent.
            var tRowParams2 = new TableRow.LayoutParams(0, -2, 1f);
            var tRowParams = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 1f);

            for (int i = 0; i < _numRows; i++)
            {
                var rw = new TableRow(_context);
                for (int j = 0; j < _numCols; j++)
                {
                    var cell = new MyCell(_context);
                    _cells.Add($"{i}|{j}", cell);
                    rw.AddView(cell._Cell, tRowParams2);
                }
                _TableViewText.AddView(rw, tRowParams);
            }
        }

        public void SetTextStyleTitle(int row, int col, int textStyle)
        {
            _cells[$"{row}|{col}"]._Title.SetTextAppearance(_context, textStyle);
        }

        /// <summary>
        /// Height is in dp. SetSingleLine(false) lets the title wrap inside that fixed height.
        /// </summary>
        public void SetTitleHeight(int row, int col, double textHeight)
        {
            _cells[$"{row}|{col}"]._Title.SetHeight(ConvertDpToPixels(textHeight));
            _cells[$"{row}|{col}"]._Title.SetSingleLine(false);
        }

        public void SetTextStyleBody(int row, int col, int textStyle)
        {
            _cells[$"{row}|{col}"]._Body.SetTextAppearance(_context, textStyle);
        }

        public void SetTextBold(int row, int col, bool isBold = true, bool isTitle = true)
        {
            MyCell cell = _cells[$"{row}|{col}"];
            if (isTitle)
            {
                if (isBold)
                    cell._Title.SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
                else
                    cell._Title.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
            }
            else
            {
                if (isBold)
                    cell._Body.SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
                else
                    cell._Body.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
            }
        }

        public void SetBodyHeight(int row, int col, double textHeight)
        {
            _cells[$"{row}|{col}"]._Body.SetHeight(ConvertDpToPixels(textHeight));
        }

        /// <summary>
        /// Applies to every cell in the grid. Passing false leaves the cells unchanged rather than
        /// undoing an earlier call.
        /// </summary>
        public void SetSingleLine(bool setSingleLine = true)
        {
            if (setSingleLine)
            {
                for (int i = 0; i < _numRows; i++)
                {
                    for (int j = 0; j < _numCols; j++)
                    {
                        _cells[$"{i}|{j}"]._Title.SetSingleLine();
                        _cells[$"{i}|{j}"]._Body.SetSingleLine();
                    }
                }
            }
        }

        public void SetBodyLines(int row, int col, int numLines)
        {
            _cells[$"{row}|{col}"]._Body.SetLines(numLines);
        }

        /// <summary>
        /// A null title or body hides that view, and a later non-null value does not make it
        /// visible again.
        /// </summary>
        public void SetElement(int row, int col, string title, string body = null)
        {
            MyCell cell = _cells[$"{row}|{col}"];
            if (title != null)
                cell._Title.Text = title;
            else
                cell._Title.Visibility = ViewStates.Gone;

            if (body != null)
                cell._Body.Text = body;
            else
                cell._Body.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Returns null for a row or column at or past the grid size, or for a title hidden through
        /// SetElement. GetBody follows the same rule.
        /// </summary>
        public string GetTitle(int row, int col)
        {
            if (row < _numRows && col < _numCols && _cells[$"{row}|{col}"]._Title.Visibility == ViewStates.Visible)
            {
                return _cells[$"{row}|{col}"]._Title.Text;
            }
            return null;
        }

        public string GetBody(int row, int col)
        {
            if (row < _numRows && col < _numCols && _cells[$"{row}|{col}"]._Body.Visibility == ViewStates.Visible)
            {
                return _cells[$"{row}|{col}"]._Body.Text;
            }
            return null;
        }

        /// <summary>
        /// Every cell, title and body is set to the white resource. Only the table container takes
        /// the given color resource.
        /// </summary>
        public void SetBackground(int color)
        {
            for (int i = 0; i < _numRows; i++)
            {
                for (int j = 0; j < _numCols; j++)
                {
                    _cells[$"{i}|{j}"]._Cell.SetBackgroundResource(Resource.Color.white);
                    _cells[$"{i}|{j}"]._Title.SetBackgroundResource(Resource.Color.white);
                    _cells[$"{i}|{j}"]._Body.SetBackgroundResource(Resource.Color.white);
                }
            }
            View.FindViewById<LinearLayout>(Resource.Id.Gen_ViewText_Table).SetBackgroundResource(color);
        }

        /// <summary>
        /// Sizes are in dp, and both zero hides the separator. Width zero means full width at the
        /// given height. Height zero means the given width at 1 dp, so (0, 40) gives 40 by 1 dp.
        /// Otherwise both values are used, and margins and horizontal centering are reapplied each
        /// time.
        /// </summary>
        public void SetSeparatorSize(double height = 0, double width = 0)
        {
            if (height == 0 && width == 0)
            {
                _Separator.Visibility = ViewStates.Gone;
                return;
            }
            _Separator.Visibility = ViewStates.Visible;
            LinearLayout.LayoutParams lParam = null;
            if (width == 0)
            {
                lParam = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, ConvertDpToPixels(height));
            }
            else if (height == 0)
            {
                lParam = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(1));
            }
            else
            {
                lParam = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(height));
            }
            lParam.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));
            lParam.Gravity = GravityFlags.CenterHorizontal;
            _Separator.LayoutParameters = lParam;
        }

        public void SetSeparatorColor(int resourceColor)
        {
            _Separator.SetBackgroundResource(resourceColor);
        }

        /// <summary>
        /// One grid cell: a vertical LinearLayout with the title above the body, both full width,
        /// starting with the GenCellText_Title and GenCellText_Body styles.
        /// </summary>
        private class MyCell
        {
            public LinearLayout _Cell;
            public TextView _Title { get; set; }
            public TextView _Body { get; set; }

            public MyCell(Context context)
            {
                var tRowParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                _Cell = new LinearLayout(context)
                {
                    Orientation = Orientation.Vertical
                };
                _Title = new TextView(context);
                _Body = new TextView(context);

                _Title.SetTextAppearance(context, Resource.Style.GenCellText_Title);
                _Body.SetTextAppearance(context, Resource.Style.GenCellText_Body);
                _Cell.AddView(_Title, tRowParams);
                _Cell.AddView(_Body, tRowParams);
            }
        }
    }
}
