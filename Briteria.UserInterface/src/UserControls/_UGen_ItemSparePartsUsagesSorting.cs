/*
 * Styles a spare-part sorting row with an id, an item count, a number, a unit, stock and usages,
 * split into top and bottom layouts. Init inflates the layout, caches the six text views, and
 * paints both layouts and each text view with fixed sorting colours, so it has to run before any
 * other member. No text is set here. Callers adjust borders, the count's visibility and colours.
 * ShowBorder(false) falls back to the container colour stored by SetBackgroundColor.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.UserControls
{
	class _UGen_ItemSparePartsUsagesSorting : UserControl
	{

		TextView _id;
		TextView _numberItems;
		TextView _number;
		TextView _um;
		TextView _stock;
		TextView _usages;

		/// <summary>
		/// Starts as the shared spare-parts container colour. SetBackgroundColor replaces it, and
		/// ShowBorder(false) reads it.
		/// </summary>
		int _backgroundColor;

		public _UGen_ItemSparePartsUsagesSorting(UActivity activity) : base(activity)
		{}

		protected override int ClientResourceId()
		{
			return Resource.Layout._UGen_ItemSparePartsUsagesSorting;
		}

		public override void Init(ViewGroup layout, bool attachToRoot = true)
		{
			base.Init(layout, attachToRoot);

			_containerResourceId = Resource.Id.PLCUserControlSparePartsUsagesSortingContainer;
			_backgroundColor = Resource.Color.PLCUserControlSparePartsContainerBackgroundColor;

			_id = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesSortingId);
			_numberItems = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesSortingNumberItems);
			_number = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesSortingNumber);
			_um = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesSortingUm);
			_stock = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesSortingStock);
			_usages = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesSortingUsages);

			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesSortingTopLayout).SetBackgroundResource(Resource.Color.PLCUserControlSparePartsSortingTopBackgroundColor);
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesSortingBottomLayout).SetBackgroundResource(Resource.Color.PLCUserControlSparePartsSortingBottomBackgroundColor);

			// Every text view gets the same sorting colour, which SetBackgroundColor later
			// overrides.
			_id.SetBackgroundResource(Resource.Color.PLCUserControlSparePartsSortingTextViewBackgroundColor);
			_numberItems.SetBackgroundResource(Resource.Color.PLCUserControlSparePartsSortingTextViewBackgroundColor);
			_number.SetBackgroundResource(Resource.Color.PLCUserControlSparePartsSortingTextViewBackgroundColor);
			_um.SetBackgroundResource(Resource.Color.PLCUserControlSparePartsSortingTextViewBackgroundColor);
			_stock.SetBackgroundResource(Resource.Color.PLCUserControlSparePartsSortingTextViewBackgroundColor);
			_usages.SetBackgroundResource(Resource.Color.PLCUserControlSparePartsSortingTextViewBackgroundColor);
			
		}

		public void ShowBorder(bool showBorder)
		{
			// True keeps any border. False repaints the top layout with the container colour, not
			// the top colour set in Init.
			if (!showBorder)
			{
				View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesSortingTopLayout).SetBackgroundResource(_backgroundColor);
			}
		}

		public void SetBorder(int borderColor, float borderSize = 0.5f)
		{
			// The border is the top layout's background seen through equal padding, 0.5 per side
			// by default. The double overload sets each side separately.
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesSortingTopLayout).SetBackgroundResource(borderColor);
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesSortingTopLayout).SetPadding(ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize));
		}

		public void SetBorder(int borderColor, double left, double top, double right, double bottom)
		{
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesSortingTopLayout).SetBackgroundResource(borderColor);
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesSortingTopLayout).SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
		}

		public void SetBorderInner(int borderColor, double left, double top, double right, double bottom)
		{
			// Applies the same padding technique to the bottom layout.
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesSortingBottomLayout).SetBackgroundResource(borderColor);
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesSortingBottomLayout).SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
		}

		public void ShowNumberItems(bool showNumberItems)
		{
			if (showNumberItems)
			{
				_numberItems.Visibility = ViewStates.Visible;
			} else
			{
				_numberItems.Visibility = ViewStates.Gone;
			}
		}

		public void SetBackgroundColor(int color)
		{
			// Storing the colour first makes a later ShowBorder(false) match it. The container and
			// all six text views are repainted, replacing the colours from Init.
			_backgroundColor = color;
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesSortingContainer).SetBackgroundResource(_backgroundColor);
			_id.SetBackgroundResource(_backgroundColor);
			_numberItems.SetBackgroundResource(_backgroundColor);
			_number.SetBackgroundResource(_backgroundColor);
			_um.SetBackgroundResource(_backgroundColor);
			_stock.SetBackgroundResource(_backgroundColor);
			_usages.SetBackgroundResource(_backgroundColor);
		}

	}
}
