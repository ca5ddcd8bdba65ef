/*
 * Fills and styles one spare-part row showing an id, an editable item count, a part number, a
 * description, a unit, a stock figure and an optional arrow. Init must run before any other
 * member, because it inflates the layout, records the container id and default colours, and caches
 * the child views the setters use. The Set overloads fill the row in one call. A border is drawn
 * by painting the inner layout and padding it. ShowBorder(false) repaints that layout with the
 * button colour last stored by SetBackgroundColor.
 */
using System;

using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.UserControls
{
	class _UGen_ItemSpareParts : UserControl
	{

		TextView _id;
		EditText _numberItems;
		TextView _number;
		TextView _description;
		TextView _um;
		TextView _stock;
		ImageView _arrow;

		/// <summary>
		/// These start as default colour resources and are replaced by SetBackgroundColor.
		/// ShowBorder(false) repaints with _buttonColor.
		/// </summary>
		int _backgroundColor;
		int _buttonColor;

		public _UGen_ItemSpareParts (UActivity activity) : base(activity)
		{ }

		protected override int ClientResourceId ()
		{
			return Resource.Layout._UGen_ItemSpareParts;
		}

		public override void Init (ViewGroup layout, bool attachToRoot = true)
		{
			base.Init (layout, attachToRoot);

			_containerResourceId = Resource.Id.PLCUserControlSparePartsContainer;
			_backgroundColor = Resource.Color.PLCUserControlSparePartsContainerBackgroundColor;
			_buttonColor = Resource.Color.PLCUserControlSparePartsButtonColor;

			_id = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsId);
			_numberItems = View.FindViewById<EditText>(Resource.Id.PLCUserControlSparePartsNumberItems);
			_number = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsNumber);
			_description = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsDescription);
			_um = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUm);
			_stock = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsStock);
			_arrow = View.FindViewById<ImageView>(Resource.Id.PLCUserControlSparePartsArrow);
		}

		public void ShowBorder (bool showBorder)
		{
			// Passing true changes nothing, so a border set earlier stays. Passing false paints
			// the inner layout with the current button colour, so its padding no longer shows a
			// separate border colour.
			if (!showBorder)
			{
				View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsButtonInnerLayout).SetBackgroundResource(_buttonColor);
			}
		}

		public void SetBorder (int borderColor, float borderSize = 0.5f)
		{
			// The border is the inner layout's own background showing through equal padding on all
			// four sides, 0.5 each by default.
			View.FindViewById<LinearLayout> (Resource.Id.PLCUserControlSparePartsButtonInnerLayout).SetBackgroundResource (borderColor);
			View.FindViewById<LinearLayout> (Resource.Id.PLCUserControlSparePartsButtonInnerLayout).SetPadding (ConvertDpToPixels (borderSize),ConvertDpToPixels (borderSize), ConvertDpToPixels (borderSize),ConvertDpToPixels (borderSize));
		}
		
		public void SetBorder (int borderColor, double left, double top, double right, double bottom)
		{
			View.FindViewById<LinearLayout> (Resource.Id.PLCUserControlSparePartsButtonInnerLayout).SetBackgroundResource (borderColor);
			View.FindViewById<LinearLayout> (Resource.Id.PLCUserControlSparePartsButtonInnerLayout).SetPadding (ConvertDpToPixels (left), ConvertDpToPixels (top), ConvertDpToPixels (right), ConvertDpToPixels (bottom));
		}
		public void SetBorderInner (int borderColor, double left, double top, double right, double bottom)
		{
			View.FindViewById<LinearLayout> (Resource.Id.PLCUserControlSparePartsInnerLayout).SetBackgroundResource (borderColor);
			View.FindViewById<LinearLayout> (Resource.Id.PLCUserControlSparePartsInnerLayout).SetPadding (ConvertDpToPixels (left), ConvertDpToPixels (top), ConvertDpToPixels (right), ConvertDpToPixels (bottom));
		}
		
		public void SetID (string id)
		{
			_id.Text = id;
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

		public int GetNumberItems()
		{
			int result;
			// TryParse leaves result at 0 when parsing fails. An empty or non-numeric entry such
			// as "" or "abc" reads as 0, while "12" reads as 12.
			int.TryParse(_numberItems.Text, out result);
			return result;
		}

		public void SetNumberItems (int? numberItems)
		{
			// Setting a value always makes the field visible. Null clears the text instead of
			// writing 0.
			ShowNumberItems (true);
			if (!numberItems.HasValue)
			{
				_numberItems.Text = string.Empty;
			}
			else
			{
				_numberItems.Text = numberItems.ToString();
			}
		}

		public void SetNumber (string number)
		{
			_number.Text = number;
		}

		public void SetDescription(string description)
		{
			_description.Text = description;
		}

		public void SetUm (string um)
		{
			_um.Text = um;
		}

		public void SetStock (double stock)
		{
			// The custom format keeps two decimals and drops a leading zero. 0 gives ".00", 3.5
			// gives "3.50", and 1234.5 gives "1234.50" because extra integer digits are kept.
			_stock.Text = stock.ToString ("##.00");
		}

		public void SetArrowImage(int arrow = 0)
		{
			// Zero, the default, hides the arrow. Any other value is used as a drawable resource
			// id.
			if (arrow == 0)
			{
				_arrow.Visibility = ViewStates.Gone;
			} else
			{
				_arrow.Visibility = ViewStates.Visible;
				_arrow.SetImageResource(arrow);
			}
		}

		/// <summary>
		/// Overloads without an item count hide that field. Overloads without a unit leave the unit
		/// text as it was. Overloads without stock show stock as ".00".
		/// </summary>
		public void Set(string id, string number, string description)
		{
			SetID(id);
			ShowNumberItems(false);
			SetNumber(number);
			SetDescription(description);
			SetStock(0.00);
		}

		public void Set(string id, int? numberItems, string number, string description)
		{
			SetID(id);
			SetNumberItems(numberItems);
			SetNumber(number);
			SetDescription(description);
			SetStock(0.0);
		}

		public void Set(string id, string number, string description, string um, double stock)
		{
			SetID(id);
			ShowNumberItems(false);
			SetNumber(number);
			SetDescription(description);
			SetUm(um);
			SetStock(stock);
		}

		public void Set(string id, int? numberItems, string number, string description, string um, double stock)
		{
			SetID(id);
			SetNumberItems(numberItems);
			SetNumber(number);
			SetDescription(description);
			SetUm(um);
			SetStock(stock);
		}

		public void Set(string id, int? numberItems, string number, string description, string um, double stock, double usages)
		{
			SetID(id);
			SetNumberItems(numberItems);
			SetNumber(number);
			SetDescription(description);
			SetUm(um);
			SetStock(stock);
		}

		public void SetBackgroundColor(int color, bool isButton = true)
		{
			// The button colour is applied to each field and to the arrow one by one. The
			// container colour goes only to the outer container, so the two colours can differ.
			if(isButton)
			{
				_buttonColor = color;
				View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsId).SetBackgroundResource(_buttonColor);
				View.FindViewById<EditText>(Resource.Id.PLCUserControlSparePartsNumberItems).SetBackgroundResource(_buttonColor);
				View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsNumber).SetBackgroundResource(_buttonColor);
				View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsDescription).SetBackgroundResource(_buttonColor);
				View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUm).SetBackgroundResource(_buttonColor);
				View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsStock).SetBackgroundResource(_buttonColor);
				View.FindViewById<ImageView>(Resource.Id.PLCUserControlSparePartsArrow).SetBackgroundResource(_buttonColor);
				
			} else
			{
				_backgroundColor = color;
				View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsContainer).SetBackgroundResource(_backgroundColor);
			}
			
		}


	}
}
