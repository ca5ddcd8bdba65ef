/*
 * Drives a row layout that shows a name, a value, optional minimum and maximum values, an arrow
 * image and a separator, looking each child up by id under _View on every call. Getters and
 * setters for the four texts pair with style methods, where the main information is the name and
 * value and the secondary information is the minimum and maximum. A null text argument leaves the
 * current text in place, so callers can update fields one at a time. Colour arguments throughout
 * are resource ids passed to SetBackgroundResource.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Briteria.Resources.UserControls
{
	class _UGen_ItemParam : UserControl
	{
		public _UGen_ItemParam(Context context)
			:base(context) { }


		/// <summary>
		/// The layout resource id handed to the base control through this override.
		/// </summary>
		protected override int ClientResourceId()
		{
			return Resource.Layout.UGen_ItemParam;
		}

		public override void Init(ViewGroup layout, bool attachToRoot = true)
		{
			base.Init(layout, attachToRoot);

			// The container id is recorded only after the base initialisation has run.
			_Container = Resource.Id.UGen_ItemParam_Container;
		}

		/// <summary>
		/// The typeface is set after the appearance so the bold or normal choice is what remains,
		/// and the family is always sans serif, whatever the style asks for.
		/// </summary>
		public void SetTextStyleName(int textStyle, bool isBold = false)
		{
			_View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Name).SetTextAppearance(_Context, textStyle);

			if(isBold)
				_View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Name).SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
			else
				_View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Name).SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
		}

		public void SetTextStyleValue(int textStyle, bool isBold = false)
		{
			_View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Value).SetTextAppearance(_Context, textStyle);

			if(isBold)
				_View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Value).SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
			else
				_View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Value).SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
		}

		public void SetTextStyleMinValue(int textStyle, bool isBold = false)
		{
			_View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_MinValue).SetTextAppearance(_Context, textStyle);

			if(isBold)
				_View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_MinValue).SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
			else
				_View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_MinValue).SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
		}

		public void SetTextStyleMaxValue(int textStyle, bool isBold = false)
		{
			_View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_MaxValue).SetTextAppearance(_Context, textStyle);

			if(isBold)
				_View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_MaxValue).SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
			else
				_View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_MaxValue).SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
		}

		public void SetTextStyleMainInformation(int textStyle, bool isBold = false)
		{
			SetTextStyleName(textStyle, isBold);
			SetTextStyleValue(textStyle, isBold);
		}

		public void SetTextStyleSecondaryInformation(int textStyle, bool isBold = false)
		{
			SetTextStyleMinValue(textStyle, isBold);
			SetTextStyleMaxValue(textStyle, isBold);
		}

		/// <summary>
		/// isBold keeps its default here, so all four fields end up normal-weight sans serif; the
		/// main and secondary variants are the way to get bold.
		/// </summary>
		public void SetTextStyle(int textStyle)
		{
			SetTextStyleName(textStyle);
			SetTextStyleValue(textStyle);
			SetTextStyleMinValue(textStyle);
			SetTextStyleMaxValue(textStyle);
		}


		//SET ARROW IMAGE
		public void SetImageArrow(int arrow)
		{
			// Any non-negative value, zero included, is treated as a drawable id and shown; a
			// negative one such as -1 hides the image with Gone, so it takes no space.
			if(arrow >= 0)
			{
				_View.FindViewById<ImageView>(Resource.Id.UGen_ItemParam_ImageView).Visibility = ViewStates.Visible;
				_View.FindViewById<ImageView>(Resource.Id.UGen_ItemParam_ImageView).SetImageResource(arrow);
			}
			else
				_View.FindViewById<ImageView>(Resource.Id.UGen_ItemParam_ImageView).Visibility = ViewStates.Gone;
		}

		/// <summary>
		/// The argument is a resource id applied as the image view's background, behind the arrow
		/// drawable.
		/// </summary>
		public void SetArrowColor(int color)
		{
			_View.FindViewById<ImageView>(Resource.Id.UGen_ItemParam_ImageView).SetBackgroundResource(color);
		}

		//SET AND GET META-DATA
		public string GetName()
		{
			return _View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Name).Text;
		}

		/// <summary>
		/// A null name keeps the existing text, while an empty string clears it; the other text
		/// setters follow the same rule.
		/// </summary>
		public void SetName(string name)
		{
			if(name != null)
				_View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Name).Text = name;
		}

		public string GetValue()
		{
			return _View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Value).Text;
		}

		public void SetValue(string value)
		{
			if(value != null)
				_View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Value).Text = value;
		}


		public string GetMinValue()
		{
			return _View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_MinValue).Text;
		}

		public void SetMinValue(string minValue)
		{
			if(minValue != null)
				_View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_MinValue).Text = minValue;
		}


		public string GetMaxValue()
		{
			return _View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_MaxValue).Text;
		}

		public void SetMaxValue(string maxValue)
		{
			if(maxValue != null)
				_View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_MaxValue).Text = maxValue;
		}


		/// <summary>
		/// Hides the second text row so it takes no space; the five-argument overload leaves that
		/// row's visibility unchanged, so the row stays hidden after this call.
		/// </summary>
		public void Set(string name, string value)
		{
			SetName(name);
			SetValue(value);
			_View.FindViewById<LinearLayout>(Resource.Id.UGen_ItemParam_TextLinearLayout2).Visibility = ViewStates.Gone;
		}
			
		/// <summary>
		/// Fills the four texts through the setters, so any null argument keeps that field's
		/// current text.
		/// </summary>
		public void Set(string name, string value, string shortDescription, string minValue, string maxValue)
		{
			SetName(name);
			SetValue(value);
			SetMinValue(minValue);
			SetMaxValue(maxValue);
		}


		//OTRAS FUNCIONES
		public void SetBackgroundColor(int color)
		{
			_View.FindViewById<RelativeLayout>(Resource.Id.UGen_ItemParam_Container).SetBackgroundResource(color);
		}

		public void SetSeparatorSize(double height = 0, double width = 0)
		{
			if(height == 0 && width == 0)
				_View.FindViewById<View>(Resource.Id.UGen_ItemParam_SeparatorView).Visibility = ViewStates.Gone;
			else
			{
				_View.FindViewById<View>(Resource.Id.UGen_ItemParam_SeparatorView).Visibility = ViewStates.Visible;
				LinearLayout.LayoutParams layoutParams;


				if(width == 0)
					layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ConvertDpToPixels(height));
				else if(height == 0)
					layoutParams = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(1));
				else
					layoutParams = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(height));

				// Every visible separator gets 4 dp side margins and 2 dp top and bottom margins
				// and is centred horizontally, whatever size was requested.
				layoutParams.SetMargins(ConvertDpToPixels(4),ConvertDpToPixels(2),ConvertDpToPixels(4),ConvertDpToPixels(2));
				layoutParams.Gravity = GravityFlags.CenterHorizontal;
				_View.FindViewById<View>(Resource.Id.UGen_ItemParam_SeparatorView).LayoutParameters = layoutParams;
			}
		}

		public void SetSeparatorColor(int resourceColor)
		{
			_View.FindViewById<View>(Resource.Id.UGen_ItemParam_SeparatorView).SetBackgroundResource(resourceColor);
		}
	}
}
