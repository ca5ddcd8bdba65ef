/*
 * Builds a grid of image tiles under an optional title, followed by a thin separator line, and
 * adds all of them to the inflated layout's list container. Init must run first, because it
 * creates the title, the table and the separator. SetTableSize then fills the table with rows of
 * tiles and records each tile in a flat list tagged with its row and column. The per-cell setters
 * and getters find a tile through GetCell. When no tile matches, including before SetTableSize has
 * run, they do nothing or return null or 0. Each tile stacks an image, with a number badge in its
 * corner, above a body text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Briteria.UserInterface.UserControls
{
    class UGen_TableButtons : UserControl
    {
        /// <summary>
        /// One grid tile: a vertical layout with a fixed-size image frame above a body text. The
        /// frame holds the image and a number badge pinned to its top-right corner. RowIndex and
        /// ColumnIndex let GetCell find the tile.
        /// </summary>
        internal class MyCell
        {
            public RelativeLayout ImageLayoutContainer { get; private set; }
            public int ImageResource { get; set; }
            public ImageView ImgView { get; set; }
            public TextView TxtImageNumber { get; set; }
            public TextView TxtBody { get; set; }
            public LinearLayout CellLayout { get; set; }
            public int RowIndex { get; set; }
            public int ColumnIndex { get; set; }
            public MyCell(Context context, int rowIndex, int columnIndex)
            {
                var rowParam = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent, 1) {
                Gravity = GravityFlags.Center
                };
                // The image frame is 75 dp square, converted to pixels by screen density. At
                // density 2.0 that is 150 px each way.
                var fixessize =
                new LinearLayout.LayoutParams((int)(75 * context.Resources.DisplayMetrics.Density), (int)(75 * context.Resources.DisplayMetrics.Density)) {
                Gravity = GravityFlags.Center
                };

                var imgParams =
                new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                // A 15 dp inset on every side leaves the image a 45 dp square inside the 75 dp
                // frame.
                imgParams.SetMargins((int)(15 * context.Resources.DisplayMetrics.Density), (int)(15 * context.Resources.DisplayMetrics.Density), (int)(15 * context.Resources.DisplayMetrics.Density), (int)(15 * context.Resources.DisplayMetrics.Density));
                var imageNumberParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                imageNumberParams.AddRule(LayoutRules.AlignParentTop);
                imageNumberParams.AddRule(LayoutRules.AlignParentRight);

                CellLayout = new LinearLayout(context) { Orientation = Orientation.Vertical };
                ImageLayoutContainer = new RelativeLayout(context);
                ImgView = new ImageView(context);

                TxtImageNumber = new TextView(context);
                TxtImageNumber.SetTextAppearance(context, Resource.Style.LabelDefaultInherit);
                // The second style is applied after the first, so where both set the same
                // attribute, the second value wins.
                TxtImageNumber.SetTextAppearance(context, Briteria.UserInterface.Resource.Style.FullScreen);

                // The badge is added after the image, so the RelativeLayout draws it on top of the
                // image.
                ImageLayoutContainer.AddView(ImgView, imgParams);
                ImageLayoutContainer.AddView(TxtImageNumber, imageNumberParams);

                TxtBody = new TextView(context);

                TxtBody.SetTextAppearance(context, Resource.Style.LabelDefault);
                TxtBody.SetTextAppearance(context, Briteria.UserInterface.Resource.Style.FullScreen);

                // The body takes weight 1 in this vertical layout, so it shares the leftover
                // height below the fixed image frame.
                CellLayout.AddView(ImageLayoutContainer, fixessize);
                CellLayout.AddView(TxtBody, rowParam);

                RowIndex = rowIndex;
                ColumnIndex = columnIndex;
            }

        }

        /// <summary>
        /// Grid dimensions from the last SetTableSize call. The getters use them as upper bounds.
        /// </summary>
        int _numRows;
        int _numCols;

        /// <summary>
        /// Every tile in creation order, row by row. Stays null until SetTableSize runs.
        /// </summary>
        List<MyCell> _cells;

        TextView _title;

        TableLayout _tableItems;
        View _separatorView;

        /// <summary>
        /// Linear search on the stored indices. Returns null for an unmatched position or while
        /// _cells is still null.
        /// </summary>
        public MyCell GetCell(int row, int col)
        {
            return _cells?.FirstOrDefault(c => c.RowIndex == row && c.ColumnIndex == col);
        }
        public UGen_TableButtons(Context context) : base(context)
        {

        }
        protected override int ClientResourceId()
        {
            return Resource.Layout.UGen_TableButtons;
        }

        /// <summary>
        /// Adds the title, the table and the separator to the list container in that order, so they
        /// appear top to bottom. The separator starts as a 2 dp gray line with 4 dp side margins
        /// and 2 dp vertical margins.
        /// </summary>
        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);
            _containerResourceId = Resource.Id.clientFrame;

            _title = new TextView(_context);
            _title.SetTextAppearance(_context, Resource.Style.LabelDefaultBold);

            var titleParams = new LinearLayout.LayoutParams(FilledParams, WrapParams);
            titleParams.SetMargins(ConvertDpToPixels(10), ConvertDpToPixels(0), ConvertDpToPixels(10), ConvertDpToPixels(0));
            View.FindViewById<LinearLayout>(Resource.Id.viewList).AddView(_title, titleParams);

            _tableItems = new TableLayout(_context);
            var tParams = new LinearLayout.LayoutParams(FilledParams, WrapParams);
            tParams.SetMargins(ConvertDpToPixels(10), ConvertDpToPixels(0), ConvertDpToPixels(10), ConvertDpToPixels(0));
            View.FindViewById<LinearLayout>(Resource.Id.viewList).AddView(_tableItems, tParams);

            var separatorParams = new LinearLayout.LayoutParams(FilledParams, ConvertDpToPixels(2));
            separatorParams.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));

            _separatorView = new View(_context);
            _separatorView.SetBackgroundColor(new Color(153, 153, 153, 255));

            View.FindViewById<LinearLayout>(Resource.Id.viewList).AddView(_separatorView, separatorParams);
        }

        /// <summary>
        /// Both zero hides the separator. A non-zero height gives a full-width line that many dp
        /// tall and ignores width. Otherwise width gives a line that many dp wide and 1 dp tall.
        /// For example, (3, 0) gives a 3 dp full-width bar and (0, 50) a 50 dp wide hairline, both
        /// centered.
        /// </summary>
        public void SetSeparatorSize(double height = 0, double width = 0)
        {
            if (height == 0 && width == 0)
            {
                _separatorView.Visibility = ViewStates.Gone;
                return;
            }


            _separatorView.Visibility = ViewStates.Visible;

            LinearLayout.LayoutParams separatorParams;

            if (height != 0)
            {
                separatorParams = new LinearLayout.LayoutParams(FilledParams, ConvertDpToPixels(height));
            }
            else if(width != 0)
            {
                separatorParams = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(1));
            }

            else
            {
                separatorParams = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(height));
            }

            separatorParams.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));
            separatorParams.Gravity = GravityFlags.CenterHorizontal;
            _separatorView.LayoutParameters = separatorParams;
        }

        /// <summary>
        /// Takes a resource id and replaces the initial gray background with it.
        /// </summary>
        public void SetSeparatorColor(int resourceColor)
        {
            _separatorView.SetBackgroundResource(resourceColor);
        }

        /// <summary>
        /// Must follow Init, since it adds rows to the table created there.
        /// </summary>
        public void SetTableSize(int numRows, int numCols)
        {

            _numRows = numRows;
            _numCols = numCols;

            _cells = new List<MyCell>();
            
            // Each tile gets width 0 and weight 1, so the columns split the row width equally.
            // With 3 columns, each takes a third, less its 1 dp margins.
            TableRow.LayoutParams oItemsParams = new TableRow.LayoutParams(0, LinearLayout.LayoutParams.WrapContent, 1.0f);
            oItemsParams.SetMargins(ConvertDpToPixels(1), ConvertDpToPixels(1), ConvertDpToPixels(1), ConvertDpToPixels(1));
            var rowParams = new TableRow.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent, 1.0f);

            for (int row = 0; row < numRows; row++)
            {
                TableRow tableRow = new TableRow(_context);

                for (int col = 0; col < numCols; col++)
                {
                    MyCell cell = new MyCell(_context, row, col);
                    _cells.Add(cell);
                    tableRow.AddView(cell.CellLayout, oItemsParams);
                }

                _tableItems.AddView(tableRow, rowParams);
            }
        }

        public void SetColSpan(int row, int col, int span)
        {
        }

		/// <summary>
		/// A null title hides the view. A non-null title sets the text without changing visibility,
		/// so a title hidden earlier stays hidden.
		/// </summary>
		public void SetTitle(string title)
		{
			if(title != null)
			{
                _title.Text = title;
			}
			else
			{
                _title.Visibility = ViewStates.Gone;
			}
		}

        /// <summary>
        /// Replaces the style's typeface with sans-serif in bold or normal weight.
        /// </summary>
        public void SetTitleBold(bool isBold=true)
        {
            if (isBold)
            {
                _title.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Bold);
            }
            else
            {
                _title.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Normal);
            }
        }

        /// <summary>
        /// Shows a badge only for a value that parses to a non-zero integer or is exactly "+". For
        /// "3", it sets the tile background to colorBackground, writes "3" into the badge and makes
        /// the image clickable. For "0", "abc" or null, it only switches to the empty background
        /// and leaves the badge text as it was.
        /// </summary>
        public void SetImageNumber(int row, int col, string imageNumber = "0", int colorBackground=Resource.Drawable.other_textview_background)
        {
            var cell = GetCell(row, col);
            if (cell == null)
                return;

            int imageNumberValue = 0;
            var imageNumberPar = Int32.TryParse(imageNumber, out imageNumberValue);
            if ((imageNumberPar && imageNumberValue != 0) || imageNumber == "+")
            {
                cell.CellLayout.SetBackgroundResource(colorBackground);

                cell.TxtImageNumber.Text = imageNumber;
                cell.ImgView.Clickable = true;
            }
            else
            {
                cell.CellLayout.SetBackgroundResource(Resource.Drawable.other_textview_background_empty);
            }
        }

        /// <summary>
        /// Applies the plain overload first. Then, for the same qualifying values, it adds a click
        /// handler to the image that forwards the click to imageContainer. Each qualifying call
        /// adds one more handler, and the null check runs at click time.
        /// </summary>
        public void SetImageNumber(int row, int col, string imageNumber, ImageView imageContainer, int colorBackground = Resource.Drawable.other_textview_background)
        {
            SetImageNumber(row, col, imageNumber, colorBackground);

            int imageNumberValue = 0;
            var imageNumberPar = Int32.TryParse(imageNumber, out imageNumberValue);

            var cell = GetCell(row, col);
            if (cell == null)
                return;
            if ((imageNumberPar && imageNumberValue != 0) || imageNumber == "+")
            {
                cell.ImgView.Click += (o, e) =>
                {
                    if (imageContainer != null)
                        imageContainer.PerformClick();
                };
            }
        }

        /// <summary>
        /// An image id of 0 hides the whole image frame, badge included. A non-zero id is shown and
        /// kept for GetImage. A null body hides the body text. Neither branch makes a hidden view
        /// visible again.
        /// </summary>
        public void SetElement(int row, int col, int image, string body)
        {
            var myCell = GetCell(row, col);
            if (myCell == null)
                return;

            if (image != 0)
            {
                myCell.ImageResource = image;
                myCell.ImgView.SetImageResource(image);
            }
            else
            {
                myCell.ImageLayoutContainer.Visibility = ViewStates.Gone;
            }

            if (body != null)
            {
                myCell.TxtBody.Text = body;
            }
            else
            {
                myCell.TxtBody.Visibility = ViewStates.Gone;
            }
        }

        public void SetElement(int row, int col, Bitmap image, string body)
        {
            var myCell = GetCell(row, col);
            if(myCell == null)
                return;

            if (image != null)
            {
                // The bitmap is scaled to 100 by 100 px and ImageResource is cleared, so GetImage
                // returns 0 for this tile.
                var newImage = Bitmap.CreateScaledBitmap(image, 100, 100, true); 
                myCell.ImageResource = 0; 
                myCell.ImgView.SetImageBitmap(newImage); 
            }
            else
            {
                myCell.ImageLayoutContainer.Visibility = ViewStates.Gone;
            }

            if (body != null)
            {
                myCell.TxtBody.Text = body;
            }
            else
            {
                myCell.TxtBody.Visibility = ViewStates.Gone;
            }
        }
        
        /// <summary>
        /// The title is shared by the whole control, so row and col only gate the result. An index
        /// at or past the grid size, or a hidden title, gives null.
        /// </summary>
        public string GetTitle(int row, int col)
        {
            if (row >= _numRows || col >= _numCols || _title.Visibility != ViewStates.Visible)
            {
                return null;
            }
            else
            {
                return _title.Text;
            }
        }
        /// <summary>
        /// Returns null for an unknown tile or a hidden body, otherwise the body text.
        /// </summary>
        public string GetBody(int row, int col)
        {
            var myCell = GetCell(row, col);
            if (myCell == null)
                return null;
            if (row >= _numRows || col >= _numCols || myCell.TxtBody.Visibility != ViewStates.Visible)
            {
                return null;
            }
            else
            {
                return myCell.TxtBody.Text;
            }
        }
        /// <summary>
        /// Checks the image view's own visibility, not the frame's. So a tile whose frame was
        /// hidden still reaches ImageResource, which holds the last non-zero id given to
        /// SetElement, or 0.
        /// </summary>
        public int GetImage(int row, int col)
        {
            var myCell = GetCell(row, col);
            if (myCell == null)
                return 0;

            if (row >= _numRows || col >= _numCols || myCell.ImgView.Visibility != ViewStates.Visible)
            {
                return 0;
            }
            else
            {
                return myCell.ImageResource;
            }
        }

        /// <summary>
        /// Pads one tile's layout. The four values are in dp.
        /// </summary>
        public void SetRowPadding(int row, int col, int left, int top, int right, int bottom)
        {
            var myCell = GetCell(row, col);
            if (myCell == null)
                return;

            myCell.CellLayout.SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }
    }
}
