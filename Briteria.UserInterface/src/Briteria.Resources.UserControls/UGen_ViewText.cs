/*
 * Builds a grid of title-and-body text cells inside the layout's body area, with a separator line
 * below it, and exposes per-cell styling, text and visibility. Init creates the table and
 * separator. SetTableSize must run next and before any cell accessor, because it creates the
 * cells. It stores them in a dictionary keyed by a "row|col" string, and every other method
 * rebuilds that key to find a cell. A coordinate outside the created grid has no entry in that
 * dictionary.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Text;

using Logger;

namespace Briteria.Resources.UserControls
{
	internal class UGen_ViewText : UserControl
	{
		/// <summary>
		/// One grid cell: a vertical LinearLayout that stacks a title TextView above a body
		/// TextView. Both are full width and as tall as their content, and they start with the
		/// txtTitle and txtGeneral appearances.
		/// </summary>
		class MyCell{
			public LinearLayout _Cell;
			public TextView _Title { get; set;}
			public TextView _Body { get; set;}

			public MyCell(Context context){
				var layoutCell = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				_Cell = new LinearLayout (context);
				_Cell.Orientation = Orientation.Vertical;
				_Title = new TextView (context);
				_Body = new TextView (context);

				_Title.SetTextAppearance (context, Resource.Style.txtTitle);
				_Body.SetTextAppearance (context, Resource.Style.txtGeneral);

				_Cell.AddView (_Title, layoutCell);
				_Cell.AddView (_Body, layoutCell);
			}
		}

		private TableLayout _TableViewText;
		private int _numRows, _numCols;
		/// <summary>
		/// Keys look like "2|0" for row 2, column 0; SetTableSize fills it.
		/// </summary>
		private System.Collections.Generic.Dictionary<String, MyCell> _cells;

		private View _Separator;

		public UGen_ViewText(Context context) : base(context)
		{
		}

		#region override Methods
		protected override int ClientResourceId()
		{
			return Resource.Layout.UGen_ViewText;
		}
		#endregion

		#region Logic
		public override void Init(ViewGroup layout, bool attachToRoot = true)
		{
			base.Init(layout, attachToRoot);
			_Container = Resource.Id.UGen_ViewText_Container;
			_TableViewText = new TableLayout (_Context);
			var layout1 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			// The table sits in the body container with 10 dp side margins; the separator is added
			// after it, so it appears below the grid.
			layout1.SetMargins (ConvertDpToPixels(10), ConvertDpToPixels(0), ConvertDpToPixels(10), ConvertDpToPixels(0));
			_View.FindViewById<LinearLayout>(Resource.Id.UGen_ViewText_Body).AddView (_TableViewText, layout1);

			// Default separator: full width and 2 dp tall, with 4 dp side and 2 dp vertical
			// margins, drawn with the ShadowBorder drawable; SetSeparatorSize and
			// SetSeparatorColor change it later.
			var layout2 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ConvertDpToPixels(2));
			layout2.SetMargins (ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));
			_Separator = new View (_Context);
			_Separator.SetBackgroundResource (Resource.Drawable.ShadowBorder);
			_View.FindViewById<LinearLayout>(Resource.Id.UGen_ViewText_Body).AddView (_Separator, layout2);
		}

		public void SetTableSize(int numRows, int numCols){
			_numRows = numRows;
			_numCols = numCols;
			// A new dictionary replaces any earlier one, but rows built by an earlier call stay
			// attached to the table.
			_cells = new System.Collections.Generic.Dictionary<string, MyCell> ();
			// Zero width with weight 1 makes the columns share the row width equally: with three
			// columns each cell gets a third, whatever the length of its text.
			var lp1 = new TableRow.LayoutParams (0, ViewGroup.LayoutParams.WrapContent, 1f);
			var lp2 = new TableRow.LayoutParams (ViewGroup.LayoutParams.MatchParent,ViewGroup.LayoutParams.WrapContent, 1f);
			for(int i = 0; i < _numRows; i++){
				var row = new TableRow (_Context);
				for (int j = 0; j < _numCols; j++) {
					var lay = new MyCell (_Context);
					_cells.Add (string.Format ("{0}|{1}", i, j), lay);
					row.AddView (lay._Cell, lp1);
						
				}
				_TableViewText.AddView (row, lp2);

			}
		}


		public void SetTextStyleTitle(int row, int col, int textStyle){
			_cells [string.Format("{0}|{1}", row, col)]._Title.SetTextAppearance(_Context, textStyle);
		}


		public void SetTextStyleBody(int row, int col, int textStyle){
			_cells [string.Format("{0}|{1}", row, col)]._Body.SetTextAppearance(_Context, textStyle);
		}

		/// <summary>
		/// isTitle chooses which TextView changes; the typeface is always sans serif, and only bold
		/// or normal is chosen.
		/// </summary>
		public void SetTextBold(int row, int col, bool isBold = true, bool isTitle = true){
			if (isTitle) {
				if (isBold)
					_cells [string.Format ("{0}|{1}", row, col)]._Title.SetTypeface (Typeface.SansSerif, TypefaceStyle.Bold);
				else
					_cells [string.Format ("{0}|{1}", row, col)]._Title.SetTypeface (Typeface.SansSerif, TypefaceStyle.Normal);
			} else {
				if (isBold)
					_cells [string.Format ("{0}|{1}", row, col)]._Body.SetTypeface (Typeface.SansSerif, TypefaceStyle.Bold);
				else
					_cells [string.Format ("{0}|{1}", row, col)]._Body.SetTypeface (Typeface.SansSerif, TypefaceStyle.Normal);
			}
				
		}


		public void SetBodyHeight(int row, int col, double textHeight){
			_cells [string.Format("{0}|{1}", row, col)]._Body.SetHeight (ConvertDpToPixels (textHeight));
		}


		/// <summary>
		/// Passing false changes nothing and does not undo an earlier single-line setting; true
		/// applies to the title and body of every cell.
		/// </summary>
		public void SetSingleLine(bool setSingleLine = true){
			if(setSingleLine)
			for (int i = 0; i < _numRows; i++) {
				for (int j = 0; j < _numCols; j++) {
					_cells [string.Format("{0}|{1}", i, j)]._Title.SetSingleLine();
					_cells [string.Format("{0}|{1}", i, j)]._Body.SetSingleLine();
				}
			}

		}

		public void SetBodyLines(int row, int col, int numLines){
			_cells [string.Format("{0}|{1}", row, col)]._Body.SetLines (numLines);
		}

		/// <summary>
		/// A null title or body hides that TextView with Gone, which also removes its space. A
		/// non-null value sets the text but does not make a previously hidden view visible again.
		/// </summary>
		public void SetElement(int row, int col, string title, string body){
			if (title != null) {
				_cells [string.Format("{0}|{1}", row, col)]._Title.Text = title;
			} else
				_cells [string.Format("{0}|{1}", row, col)]._Title.Visibility = ViewStates.Gone;
			if (body != null)
				_cells [string.Format("{0}|{1}", row, col)]._Body.Text = body; 
			else
				_cells [string.Format("{0}|{1}", row, col)]._Body.Visibility = ViewStates.Gone;
		}


		public string GetTitle(int row, int col){
			// Only the upper bounds are checked, so a negative row or column still reaches the
			// dictionary lookup, which throws for an absent key. A hidden title returns null, the
			// same as an out-of-range position.
			if (row < _numRows && col < _numCols) {
				if (_cells [string.Format ("{0}|{1}", row, col)]._Title.Visibility == ViewStates.Visible)
					return _cells [string.Format ("{0}|{1}", row, col)]._Title.Text;
			}
			return null;
		}


		public string GetBody(int row, int col){
			if (row < _numRows && col < _numCols) {
				if (_cells [string.Format ("{0}|{1}", row, col)]._Body.Visibility == ViewStates.Visible)
					return _cells [string.Format ("{0}|{1}", row, col)]._Body.Text;
			}
			return null;

		}


		/// <summary>
		/// The color argument is a resource id applied to the body container. Every cell, title and
		/// body gets the ubutton drawable regardless of that argument.
		/// </summary>
		public void SetBackground(int color){
			for (int i = 0; i < _numRows; i++) {
				for (int j = 0; j < _numCols; j++) {
					_cells [string.Format ("{0}|{1}", i, j)]._Cell.SetBackgroundResource (Resource.Drawable.ubutton);
					_cells [string.Format ("{0}|{1}", i, j)]._Title.SetBackgroundResource (Resource.Drawable.ubutton);
					_cells [string.Format ("{0}|{1}", i, j)]._Body.SetBackgroundResource (Resource.Drawable.ubutton);
				}
			}
			_View.FindViewById<LinearLayout> (Resource.Id.UGen_ViewText_Body).SetBackgroundResource (color);
		}

		public void SetSeparatorSize(double height = 0, double width = 0){
			// Both zero hides the separator. A zero width gives full width at the given height, so
			// (3, 0) yields match-parent by 3 dp. A zero height gives the given width at 1 dp
			// tall, and setting both uses both. Margins and horizontal centering are reapplied on
			// every call.
			if (height == 0 && width == 0) {
				_Separator.Visibility = ViewStates.Gone;
			} else {
				_Separator.Visibility = ViewStates.Visible;
				LinearLayout.LayoutParams layout2;
				if (width == 0)
					layout2 = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ConvertDpToPixels (height));
				else if (height == 0)
					layout2 = new LinearLayout.LayoutParams (ConvertDpToPixels (width), ConvertDpToPixels (1));
				else
					layout2 = new LinearLayout.LayoutParams (ConvertDpToPixels (width), ConvertDpToPixels (height));
				layout2.SetMargins (ConvertDpToPixels (4), ConvertDpToPixels (2), ConvertDpToPixels (4), ConvertDpToPixels (2));

				layout2.Gravity = GravityFlags.CenterHorizontal;
				_Separator.LayoutParameters = layout2;
			}
		}


		public void SetSeparatorColor(int resourceColor){
			_Separator.SetBackgroundResource (resourceColor);
		}

		#endregion
	}
}
