/*
 * Shows one parameter as a name and a value, with optional min and max values, an arrow image and
 * a separator, all held in an inflated layout. No view references are cached. Each method looks
 * its view up by id on View, so Init must have run before any other call. The style methods set a
 * text appearance and then a typeface, and the text setters ignore null.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Briteria.UserInterface.UserControls
{
    internal class _UGen_ItemParam : UserControl
    {

        public _UGen_ItemParam(Context context) : base(context)
        {

        }

        protected override int ClientResourceId()
        {
            return Resource.Layout.UserControl_UGen_ItemParam;
        }

        #region Init

        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);

            _containerResourceId = Resource.Id.UGen_ItemParam_Container;


        }

        /// <summary>
        /// SetTextAppearance runs before SetTypeface, so the typeface always ends as sans-serif,
        /// bold or normal, whatever the style resource asked for. The other three style methods
        /// follow the same steps.
        /// </summary>
        public void SetTextStyleName(int textStyle, bool isBold = false)
        {
            View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Name).SetTextAppearance(_context, textStyle);
            if (isBold)
                View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Name).SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
            else
                View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Name).SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
        }

        public void SetTextStyleValue(int textStyle, bool isBold = false)
        {
            View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Value).SetTextAppearance(_context, textStyle);
            if (isBold)
                View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Value).SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
            else
                View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Value).SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
        }

        public void SetTextStyleMinValue(int textStyle, bool isBold = false)
        {
            View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Min_Value).SetTextAppearance(_context, textStyle);
            if (isBold)
                View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Min_Value).SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
            else
                View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Min_Value).SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
        }

        public void SetTextStyleMaxValue(int textStyle, bool isBold = false)
        {
            View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Max_Value).SetTextAppearance(_context, textStyle);
            if (isBold)
                View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Max_Value).SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
            else
                View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Max_Value).SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
        }

        /// <summary>
        /// Name and value share one style. SetTextStyleSecondaryInformation does the same for min
        /// and max.
        /// </summary>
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
        /// All four texts take the style with normal weight, since isBold keeps its default of
        /// false.
        /// </summary>
        public void SetTextStyle(int textStyle)
        {
            SetTextStyleName(textStyle);
            SetTextStyleValue(textStyle);
            SetTextStyleMinValue(textStyle);
            SetTextStyleMaxValue(textStyle);
        }

        /// <summary>
        /// A negative arrow hides the image. Zero or more shows it and is used as the image
        /// resource id.
        /// </summary>
        public void SetImageArrow(int arrow)
        {
            if(arrow >= 0)
            {
                View.FindViewById<ImageView>(Resource.Id.UGen_ItemParam_Arrow).Visibility = ViewStates.Visible;
                View.FindViewById<ImageView>(Resource.Id.UGen_ItemParam_Arrow).SetImageResource(arrow);
            }
            else
            {
                View.FindViewById<ImageView>(Resource.Id.UGen_ItemParam_Arrow).Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Sets a background resource behind the arrow image; it does not tint the image itself.
        /// </summary>
        public void SetArrowColor(int color)
        {
            View.FindViewById<ImageView>(Resource.Id.UGen_ItemParam_Arrow).SetBackgroundResource(color);
        }

        /// <summary>
        /// Returns the current text. Because setters ignore null, this is the last non-null value
        /// set.
        /// </summary>
        public string GetName()
        {
            return View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Name).Text;
        }

        /// <summary>
        /// A null name is ignored and the current text kept. SetValue, SetMinValue and SetMaxValue
        /// do the same.
        /// </summary>
        public void SetName(string name)
        {
            if(name != null)
                View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Name).Text = name;
        }

        public string GetValue()
        {
            return View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Value).Text;
        }

        public void SetValue(string value)
        {
            if (value != null)
                View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Value).Text = value;
        }

        public string GetMinValue()
        {
            return View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Min_Value).Text;
        }

        public void SetMinValue(string minValue)
        {
            if (minValue != null)
                View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Min_Value).Text = minValue;
        }

        public string GetMaxValue()
        {
            return View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Max_Value).Text;
        }

        public void SetMaxValue(string maxValue)
        {
            if (maxValue != null)
                View.FindViewById<TextView>(Resource.Id.UGen_ItemParam_Max_Value).Text = maxValue;
        }

        /// <summary>
        /// Hides the Container_ParamSx layout. The five-argument overload does not show it again.
        /// </summary>
        public void Set(string name, string value)
        {
            SetName(name);
            SetValue(value);
            View.FindViewById<LinearLayout>(Resource.Id.UGen_ItemParam_Container_ParamSx).Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Each null argument leaves its text as it was.
        /// </summary>
        public void Set(string name, string value, string shortDescription, string minValue, string maxValue)
        {
            SetName(name);
            SetValue(value);
            SetMinValue(minValue);
            SetMaxValue(maxValue);
        }

        /// <summary>
        /// The argument is a color resource id passed to SetBackgroundResource.
        /// </summary>
        public void SetBackgroundColor(int color)
        {
            View.FindViewById<RelativeLayout>(Resource.Id.UGen_ItemParam_Container).SetBackgroundResource(color);
        }

        /// <summary>
        /// Sizes are in dp, and both zero hides the separator. Width zero gives full width at the
        /// given height, so (2) is full width by 2 dp. Height zero gives the given width at 1 dp. A
        /// sized call shows the separator again, centered, with 4 dp side margins and 2 dp top and
        /// bottom margins.
        /// </summary>
        public void SetSeparatorSize(double height = 0, double width = 0)
        {
            if (height == 0 && width == 0)
            {
                View.FindViewById<View>(Resource.Id.UGen_ItemParam_Separator).Visibility = ViewStates.Gone;
                return;
            }
            View.FindViewById<View>(Resource.Id.UGen_ItemParam_Separator).Visibility = ViewStates.Visible;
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
            View.FindViewById<View>(Resource.Id.UGen_ItemParam_Separator).LayoutParameters = lParam;
        }

        public void SetSeparatorColor(int resourceColor)
        {
            View.FindViewById<View>(Resource.Id.UGen_ItemParam_Separator).SetBackgroundResource(resourceColor);
        }
        #endregion Init
    }
}
