/*
 * Fills and restyles one item layout made of a label, an optional arrow image, a container and a
 * separator. Every method looks up its child again with View.FindViewById on each call instead of
 * caching it, so View must be set first. Either the base Init inflates the layout named by
 * ClientResourceId, or the internal Init takes a view that is already built. Colour arguments are
 * resource ids passed to SetBackgroundResource, not colour values.
 */
using System;

using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.UserControls
{
	class _UGen_ItemPLC : UserControl
	{
		public _UGen_ItemPLC (UActivity activity) : base(activity) { }
		public _UGen_ItemPLC (Context context) : base(context) { }

		protected override int ClientResourceId () { return Resource.Layout._UGen_ItemPLC; }

		/// <summary>
		/// Takes an already built view as View without inflating ClientResourceId's layout. That
		/// view must contain the same child ids that the setters look up.
		/// </summary>
		internal void Init (View view) { View = view; }

		public override void Init (ViewGroup layout, bool attachToRoot = true)
		{
			base.Init (layout, attachToRoot);
		}

		public void SetTextStyle (int textStyle)
		{
			// textStyle is a style resource id, applied through the control's stored context.
			View.FindViewById<TextView> (Resource.Id.PLCUserControlButtonText).SetTextAppearance(_context, textStyle);
		}

		public void SetTextBold (bool isBold = true)
		{
			if (isBold) View.FindViewById<TextView> (Resource.Id.PLCUserControlButtonText).SetTypeface (Typeface.SansSerif, TypefaceStyle.Bold);
			else View.FindViewById<TextView> (Resource.Id.PLCUserControlButtonText).SetTypeface (Typeface.SansSerif, TypefaceStyle.Normal);
		}

		public String GetText ()
		{
			return View.FindViewById<TextView> (Resource.Id.PLCUserControlButtonText).Text;
		}

		public void SetText (String body)
		{
			View.FindViewById<TextView> (Resource.Id.PLCUserControlButtonText).Text = body;
		}

		public void SetImageArrow (int arrow)
		{
			// Any value of zero or above is used as a drawable resource id and makes the arrow
			// visible. A negative value removes the arrow from layout with Gone.
			if (arrow >= 0)
			{
				View.FindViewById<ImageView> (Resource.Id.PLCUserControlArrowImage).Visibility = ViewStates.Visible;
				View.FindViewById<ImageView> (Resource.Id.PLCUserControlArrowImage).SetImageResource (arrow);
			}
			else View.FindViewById<ImageView> (Resource.Id.PLCUserControlArrowImage).Visibility = ViewStates.Gone;
		}

		public void SetArrowBackgroundColor (int color)
		{
			View.FindViewById<ImageView> (Resource.Id.PLCUserControlArrowImage).SetBackgroundResource (color);
		}

		public void SetBackgroundColor (int color)
		{
			View.FindViewById<RelativeLayout> (Resource.Id.PLCUserControlContainer).SetBackgroundResource (color);
		}

		public void SetSeparatorSize (double height = 0.0, double width = 0.0)
		{
			// When both sizes are zero, which is what the default call passes, the separator is
			// removed. Otherwise each size passes through ConvertDpToPixels. For example,
			// SetSeparatorSize(width: 20) gives a separator 20 wide by 1 high.
			if (height == 0.0 && width == 0.0) View.FindViewById<View> (Resource.Id.PLCUserControlSeparator).Visibility = ViewStates.Gone;
			else
			{
				View.FindViewById<View> (Resource.Id.PLCUserControlSeparator).Visibility = ViewStates.Visible;
				LinearLayout.LayoutParams layoutParams = null;

				// vertical layout only has an height parameter
				if (width == 0.0) { layoutParams = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.MatchParent, ConvertDpToPixels (height)); }

				// horizontal layout only has a width parameter to guarantee the correct drawing without corruption
				else if (height == 0.0) { layoutParams = new LinearLayout.LayoutParams (ConvertDpToPixels(width), ConvertDpToPixels(1.0)); }

				// regular layout contains both the parameters
				else { layoutParams = new LinearLayout.LayoutParams (ConvertDpToPixels (width), ConvertDpToPixels (height)); }

				// set margin and center the separator horizontally
				layoutParams.SetMargins (ConvertDpToPixels (4.0), ConvertDpToPixels (2.0), ConvertDpToPixels (4.0), ConvertDpToPixels (2.0));
				layoutParams.Gravity = GravityFlags.CenterHorizontal;

				View.FindViewById<View> (Resource.Id.PLCUserControlSeparator).LayoutParameters = layoutParams;
			}
		}

		public void SetSeparatorColor (int resourceColor)
		{
			View.FindViewById<View> (Resource.Id.PLCUserControlSeparator).SetBackgroundResource (resourceColor);
		}
	}
}
