/*
 * Styles a spare-part sorting row with an id, an item count, a number, a unit and a stock field,
 * split into a top and a bottom layout. Init inflates the layout, caches the five text views, and
 * paints both layouts and each text view with fixed sorting colours, so it must run before the
 * other methods. No text is set here. Callers change only borders, the count's visibility and
 * colours. ShowBorder(false) reuses the container colour stored by SetBackgroundColor.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.UserControls
{
	class _UGen_ItemSparePartsSorting : UserControl
	{

		TextView _id;
		TextView _numberItems;
		TextView _number;
		TextView _um;
		TextView _stock;

		/// <summary>
		/// Starts as the shared spare-parts container colour. SetBackgroundColor replaces it, and
		/// ShowBorder(false) reads it.
		/// </summary>
		int _backgroundColor;

		public _UGen_ItemSparePartsSorting(UActivity activity) : base(activity)
		{ }

		protected override int ClientResourceId()
		{
			return Resource.Layout._UGen_ItemSparePartsSorting;
		}

		public override void Init(ViewGroup layout, bool attachToRoot = true)
		{
			base.Init(layout, attachToRoot);

			_containerResourceId = Resource.Id.PLCUserControlSparePartsSortingContainer;
			_backgroundColor = Resource.Color.PLCUserControlSparePartsContainerBackgroundColor;

			_id = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsSortingId);
			_numberItems = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsSortingNumberItems);
			_number = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsSortingNumber);
			_um = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsSortingUm);
			_stock = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsSortingStock);

			
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsSortingTopLayout).SetBackgroundResource(Resource.Color.PLCUserControlSparePartsSortingTopBackgroundColor);
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsSortingBottomLayout).SetBackgroundResource(Resource.Color.PLCUserControlSparePartsSortingBottomBackgroundColor);

			// Each text view gets its own background here, which SetBackgroundColor later
			// replaces.
			_id.SetBackgroundResource(Resource.Color.PLCUserControlSparePartsSortingTextViewBackgroundColor);
			_numberItems.SetBackgroundResource(Resource.Color.PLCUserControlSparePartsSortingTextViewBackgroundColor);
			_number.SetBackgroundResource(Resource.Color.PLCUserControlSparePartsSortingTextViewBackgroundColor);
			_um.SetBackgroundResource(Resource.Color.PLCUserControlSparePartsSortingTextViewBackgroundColor);
			_stock.SetBackgroundResource(Resource.Color.PLCUserControlSparePartsSortingTextViewBackgroundColor);
			
		}

		public void ShowBorder(bool showBorder)
		{
			// True leaves any border in place. False repaints the top layout with the container
			// colour, not the top colour that Init applied.
			if (!showBorder)
			{
				View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsSortingTopLayout).SetBackgroundResource(_backgroundColor);
			}
		}

		public void SetBorder(int borderColor, float borderSize = 0.5f)
		{
			// The border shows as the top layout's background seen through equal padding, 0.5 per
			// side by default.
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsSortingTopLayout).SetBackgroundResource(borderColor);
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsSortingTopLayout).SetPadding(ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize));
		}

		public void SetBorder(int borderColor, double left, double top, double right, double bottom)
		{
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsSortingTopLayout).SetBackgroundResource(borderColor);
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsSortingTopLayout).SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
		}

		public void SetBorderInner(int borderColor, double left, double top, double right, double bottom)
		{
			// Uses the same background-through-padding technique as SetBorder, but on the bottom
			// layout and with separate padding for each side.
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsSortingBottomLayout).SetBackgroundResource(borderColor);
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsSortingBottomLayout).SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
		}

		public void ShowNumberItems(bool showNumberItems)
		{
			// Gone frees the field's space in the layout, unlike Invisible.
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
			// Storing the colour makes a later ShowBorder(false) use it. The container and every
			// text view are repainted, replacing the colours that Init applied.
			_backgroundColor = color;
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsSortingContainer).SetBackgroundResource(_backgroundColor);
			_id.SetBackgroundResource(_backgroundColor);
			_numberItems.SetBackgroundResource(_backgroundColor);
			_number.SetBackgroundResource(_backgroundColor);
			_um.SetBackgroundResource(_backgroundColor);
			_stock.SetBackgroundResource(_backgroundColor);
		}

	}
}
