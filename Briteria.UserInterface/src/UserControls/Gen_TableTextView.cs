/*
 * Builds a grid of title-and-body text cells inside an inflated layout, with a grey separator line
 * under the grid. Init creates the TableLayout and the separator. SetTableSize then fills the
 * table and records every cell in a dictionary keyed "row|col", and all per-cell setters and
 * getters look cells up by that key. A per-cell call made before SetTableSize, or with a row or
 * column outside the grid, fails on the dictionary lookup. The getters return null instead for
 * indexes at or past the grid size.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Briteria.UserInterface.UserControls
{
    internal class UGen_TableTextView : UserControl
    {
        /// <summary>
        /// Cell lookup keyed by "row|col", so row 2, column 3 is "2|3". It is null until
        /// SetTableSize runs.
        /// </summary>
        private Dictionary<string, MyCell> _cells;
        private View _separator;
        /// <summary>
        /// Raised from the body long-click handlers hooked by SetBodyLongClick, with the body view
        /// as sender.
        /// </summary>
        public event EventHandler OnBodyLongClick;
        private TableLayout _tableViewText;
        /// <summary>
        /// Grid size from the last SetTableSize, used as bounds by GetTitle and GetBody.
        /// </summary>
        private int _numRows;
        private int _numCols;

        public UGen_TableTextView(Context context) : base(context)
        {
        }

        protected override int ClientResourceId()
        {
            return Resource.Layout.UserControl_Gen_TableTextView;
        }

        #region Init
        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);

            _containerResourceId = Resource.Id.Gen_TableTextView_Container;

            // The table is added to Gen_TableTextView_Table first, with 10 dp side margins, so the
            // separator added after it sits below it.
            _tableViewText = new TableLayout(_context);
            var clayoutParam = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            clayoutParam.SetMargins(ConvertDpToPixels(10), ConvertDpToPixels(0), ConvertDpToPixels(10), ConvertDpToPixels(0));
            View.FindViewById<LinearLayout>(Resource.Id.Gen_TableTextView_Table).AddView(_tableViewText, clayoutParam);

            // Default separator: full width, 2 dp tall, with 4 dp side margins and 2 dp top and
            // bottom margins. SetSeparatorSize replaces these.
            var params1 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, ConvertDpToPixels(2));
            params1.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));

            _separator = new View(_context);
            _separator.SetBackgroundColor(new Color(153, 153, 153));
            View.FindViewById<LinearLayout>(Resource.Id.Gen_TableTextView_Table).AddView(_separator, params1);
        }

        /// <summary>
        /// Sizes are in dp, and both zero hides the separator. Width zero gives full width at the
        /// given height, so (3) is MatchParent by 3 dp. Height zero gives the given width at 1 dp,
        /// so (0, 50) is 50 by 1 dp. Any sized call makes the separator visible again and centers
        /// it with the same margins Init used.
        /// </summary>
        public void SetSeparatorSize(double height = 0, double width = 0)
        {
            if (height == 0 && width == 0)
            {
                _separator.Visibility = ViewStates.Gone;
                return;
            }
            _separator.Visibility = ViewStates.Visible;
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
            _separator.LayoutParameters = lParam;
        }

        public void SetSeparatorColor(int resourceColor)
        {
            _separator.SetBackgroundResource(resourceColor);
        }

        /// <summary>
        /// Each call replaces the dictionary and appends new rows. Rows added by earlier calls stay
        /// in the table but can no longer be reached by key.
        /// </summary>
        public void SetTableSize(int numRows, int numCols, bool isVertical = true)
        {
            _numRows = numRows;
            _numCols = numCols;

            _cells = new Dictionary<string, MyCell>();

            TableRow.LayoutParams tRowParams2;
            // -2 is WrapContent. Vertical cells get weight 1, so a row's spare width is shared
            // equally, and three columns each get a third. Otherwise cells keep their wrapped
            // width.
            if (isVertical)
                tRowParams2 = new TableRow.LayoutParams(-2, -2, 1f);
            else
                tRowParams2 = new TableRow.LayoutParams(-2, -2);
            TableRow.LayoutParams tRowParams = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 1f);

            for (int i = 0; i < numRows; i++)
            {
                var rw = new TableRow(_context);
                for (int j = 0; j < numCols; j++)
                {
                    var cell = new MyCell(_context, isVertical);
                    _cells.Add($"{i}|{j}", cell);
                    rw.AddView(cell.Cell, tRowParams2);
                }
                _tableViewText.AddView(rw, tRowParams);
            }
        }

        public void SetColSpan(int row, int col, int span)
        {
        }

        /// <summary>
        /// Each call adds another handler, so hooking the same cell twice raises OnBodyLongClick
        /// twice per long click.
        /// </summary>
        public void SetBodyLongClick(int row, int col)
        {
            _cells[$"{row}|{col}"].Body.LongClick += (s, e) =>
            {
                if (OnBodyLongClick != null)
                    OnBodyLongClick(s, e);
            };
        }

        public void SetTextStyleTitle(int row, int col, int textStyle)
        {
            _cells[$"{row}|{col}"].Title.SetTextAppearance(_context, textStyle);
        }

        public void SetTextStyleBody(int row, int col, int textStyle)
        {
            _cells[$"{row}|{col}"].Body.SetTextAppearance(_context, textStyle);
        }

        /// <summary>
        /// A null title or body hides that view. A later non-null value sets the text but does not
        /// make a hidden view visible again. The hint is set only when body is non-null.
        /// </summary>
        public void SetElement(int row, int col, string title, string body, string hint = null)
        {
            MyCell cell = _cells[$"{row}|{col}"];
            if (title != null)
                cell.Title.Text = title;
            else
                cell.Title.Visibility = ViewStates.Gone;

            if (body != null)
            {
                cell.Body.Text = body;
                cell.Body.Hint = hint;
            }
            else
                cell.Body.Visibility = ViewStates.Gone;
        }

        public void SetTextBold(int row, int col, bool isBold = true, bool isTitle = true)
        {
            MyCell cell = _cells[$"{row}|{col}"];
            if (isTitle)
            {
                if (isBold)
                    cell.Title.SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
                else
                    cell.Title.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
            }
            else
            {
                if (isBold)
                    cell.Body.SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
                else
                    cell.Body.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
            }
        }

        /// <summary>
        /// Returns null when row or col is at or past the grid size, or when the title was hidden
        /// through SetElement. GetBody applies the same rule to the body.
        /// </summary>
        public string GetTitle(int row, int col)
        {
            if (row < _numRows && col < _numCols && _cells[$"{row}|{col}"].Title.Visibility == ViewStates.Visible)
            {
                return _cells[$"{row}|{col}"].Title.Text;
            }
            return null;
        }

        public string GetBody(int row, int col)
        {
            if (row < _numRows && col < _numCols && _cells[$"{row}|{col}"].Body.Visibility == ViewStates.Visible)
            {
                return _cells[$"{row}|{col}"].Body.Text;
            }
            return null;
        }

        /// <summary>
        /// Pads one cell's container view, not a whole row, converting each side from dp.
        /// </summary>
        public void SetRowPadding(int row, int col, int left, int top, int right, int bottom)
        {
            var cell = _cells[$"{row}|{col}"];
            cell.Cell.SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }

        public void SetElementPadding(int row, int col, int left, int top, int right, int bottom, bool isTitle = true)
        {
            var cell = _cells[$"{row}|{col}"];
            if (isTitle)
            {
                cell.Title.SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
            }
            else
                cell.Body.SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }

        #endregion
    }
}
