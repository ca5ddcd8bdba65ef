/*
 * Fills and styles a spare-part row like the plain spare-parts item, with an extra usages figure.
 * The row holds an id, an editable item count, a number, a description, a unit, stock, usages and
 * an optional arrow. Init must run first, because it inflates the layout, records the container id
 * and default colours, and caches the child views every setter relies on. The Set overloads fill
 * the row at once and zero the usages unless the seven-argument form supplies it. A border is the
 * inner layout's background showing through its padding. ShowBorder(false) hides it by repainting
 * with the button colour stored by SetBackgroundColor.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Briteria.UserInterface.Pages;
using System;

namespace Briteria.UserInterface.UserControls
{
	class _UGen_ItemSparePartsUsages : UserControl
	{

		TextView _id;
		EditText _numberItems;
		TextView _number;
		TextView _description;
		TextView _um;
		TextView _stock;
		TextView _usages;
		ImageView _arrow;

		int _backgroundColor;
		/// <summary>
		/// These hold default colour resources from Init. SetBackgroundColor replaces them, and
		/// ShowBorder(false) reads _buttonColor.
		/// </summary>
		int _buttonColor;

		public _UGen_ItemSparePartsUsages(UActivity activity) : base(activity)
		{ }

		protected override int ClientResourceId()
		{
			return Resource.Layout._UGen_ItemSparePartsUsages;
		}

		public override void Init(ViewGroup layout, bool attachToRoot = true)
		{
			base.Init(layout, attachToRoot);

			_containerResourceId = Resource.Id.PLCUserControlSparePartsUsagesContainer;
			_backgroundColor = Resource.Color.PLCUserControlSparePartsContainerBackgroundColor;
			_buttonColor = Resource.Color.PLCUserControlSparePartsButtonColor;

			_id = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesId);
			_numberItems = View.FindViewById<EditText>(Resource.Id.PLCUserControlSparePartsUsagesNumberItems);
			_number = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesNumber);
			_description = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesDescription);
			_um = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesUm);
			_stock = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesStock);
			_usages = View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesUsages);
			_arrow = View.FindViewById<ImageView>(Resource.Id.PLCUserControlSparePartsUsagesArrow);
		}

		public void ShowBorder(bool showBorder)
		{
			// True leaves the current border. False paints the inner layout in the button colour,
			// so no separate border colour shows in its padding.
			if (!showBorder)
			{
				View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesButtonInnerLayout).SetBackgroundResource(_buttonColor);
			}
		}

		public void SetBorder(int borderColor, float borderSize = 0.5f)
		{
			// Equal padding on all sides, 0.5 by default, lets the border colour show around the
			// children.
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesButtonInnerLayout).SetBackgroundResource(borderColor);
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesButtonInnerLayout).SetPadding(ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize));
		}

		public void SetBorder(int borderColor, double left, double top, double right, double bottom)
		{
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesButtonInnerLayout).SetBackgroundResource(borderColor);
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesButtonInnerLayout).SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
		}
		public void SetBorderInner(int borderColor, double left, double top, double right, double bottom)
		{
			// Applies the same padding technique to the second, inner layout, allowing a border of
			// its own on each side.
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesInnerLayout).SetBackgroundResource(borderColor);
			View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesInnerLayout).SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
		}

		public void SetID(string id)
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
			// Empty or non-numeric text reads as 0, and "7" reads as 7.
			return int.TryParse(_numberItems.Text, out int numberItems) ? numberItems : 0;
		}

		public void SetNumberItems(int? numberItems)
		{
			// Any call makes the field visible, even with null. Null shows an empty field instead
			// of 0.
			ShowNumberItems(true);
			if (!numberItems.HasValue)
			{
				_numberItems.Text = string.Empty;
			} else
			{
				_numberItems.Text = numberItems.ToString();
			}
		}

		public void SetNumber(string number)
		{
			_number.Text = number;
		}

		public void SetDescription(string description)
		{
			_description.Text = description;
		}

		public void SetUm(string um)
		{
			_um.Text = um;
		}

		public void SetStock(double stock)
		{
			// The custom format keeps two decimals and drops a leading zero, so 0.5 shows ".50"
			// and 12 shows "12.00".
			_stock.Text = stock.ToString("##.00");
		}

		public void SetUsages(double usages)
		{
			// Uses the same format as stock: 0 shows ".00", 2.25 shows "2.25" and 150 shows
			// "150.00".
			_usages.Text = usages.ToString("##.00");
		}

		public void SetArrowImage(int arrow = 0)
		{
			// Zero, the default, hides the arrow. Any other value is a drawable resource id.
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
		/// Overloads without an item count hide that field, and overloads without a unit leave its
		/// text unchanged. Overloads without stock reset it to ".00". Every overload except the
		/// seven-argument one sets usages to ".00".
		/// </summary>
		public void Set(string id, string number, string description)
		{
			SetID(id);
			ShowNumberItems(false);
			SetNumber(number);
			SetDescription(description);
			SetStock(0.00);
			SetUsages(0.00);
		}

		public void Set(string id, int? numberItems, string number, string description)
		{
			SetID(id);
			SetNumberItems(numberItems);
			SetNumber(number);
			SetDescription(description);
			SetStock(0.0);
			SetUsages(0.00);
		}

		public void Set(string id, string number, string description, string um, double stock)
		{
			SetID(id);
			ShowNumberItems(false);
			SetNumber(number);
			SetDescription(description);
			SetUm(um);
			SetStock(stock);
			SetUsages(0.00);
		}

		public void Set(string id, int? numberItems, string number, string description, string um, double stock)
		{
			SetID(id);
			SetNumberItems(numberItems);
			SetNumber(number);
			SetDescription(description);
			SetUm(um);
			SetStock(stock);
			SetUsages(0.00);
		}

		public void Set(string id, int? numberItems, string number, string description, string um, double stock, double usages)
		{
			SetID(id);
			SetNumberItems(numberItems);
			SetNumber(number);
			SetDescription(description);
			SetUm(um);
			SetStock(stock);
			SetUsages(usages);
		}

		public void SetBackgroundColor(int color, bool isButton = true)
		{
			// The button colour is applied to each field, the usages view and the arrow one by
			// one. The container colour goes only to the outer container.
			if (isButton)
			{
				_buttonColor = color;
				View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesId).SetBackgroundResource(_buttonColor);
				View.FindViewById<EditText>(Resource.Id.PLCUserControlSparePartsUsagesNumberItems).SetBackgroundResource(_buttonColor);
				View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesNumber).SetBackgroundResource(_buttonColor);
				View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesDescription).SetBackgroundResource(_buttonColor);
				View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesUm).SetBackgroundResource(_buttonColor);
				View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesStock).SetBackgroundResource(_buttonColor);
				View.FindViewById<TextView>(Resource.Id.PLCUserControlSparePartsUsagesUsages).SetBackgroundResource(_buttonColor);
				View.FindViewById<ImageView>(Resource.Id.PLCUserControlSparePartsUsagesArrow).SetBackgroundResource(_buttonColor);

			}
			else
			{
				_backgroundColor = color;
				View.FindViewById<LinearLayout>(Resource.Id.PLCUserControlSparePartsUsagesContainer).SetBackgroundResource(_backgroundColor);
			}
		}

	}
}
