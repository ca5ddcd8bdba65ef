/*
 * Shows a compact spare-part row with an id, an item count and a number, framed by an outer and an
 * inner border layout. Init finds the three text views and applies starting colors: the border
 * color on the outer border, white on the inner border, and the green text color resource as the
 * background of the three text views. The border and visibility setters work like those of the
 * full spare-part item. SetBackgroundColor repaints the root and all three text views together and
 * remembers the color for ShowBorder(false).
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Rides.Constants;
using Briteria.Entities.Report;


namespace Briteria.Resources.UserControls 
{
    internal class _UGen_ItemSparePartsSorting : UserControl
    {
        private TextView _ID;
        private TextView _NumberItems;
        private TextView _Number;
        private int _BackgroundColor;

        public _UGen_ItemSparePartsSorting(UActivity activity)
            : base(activity)
        {
        }

        protected override int ClientResourceId()
        {
            return Resource.Layout.Gen_ItemSparePartsSorting;
        }


        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);

            _Container = Resource.Id.Gen_ItemSparePartsSorting_lt;
            _BackgroundColor = Resource.Color.Gen_ButtonGreenBackground;

            _ID = _View.FindViewById<TextView>(Resource.Id.Gen_ItemSparePartsSorting_ID);
            _NumberItems = _View.FindViewById<TextView>(Resource.Id.Gen_ItemSparePartsSorting_NumberItems);
            _Number = _View.FindViewById<TextView>(Resource.Id.Gen_ItemSparePartsSorting_Number);

            // Applied only once here. SetBorder and SetBorderInner can later replace these colors
            // and add padding.
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSparePartsSorting_border).SetBackgroundResource(Resource.Color.Gen_ItemSpareParts_borderColor);
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSparePartsSorting_border_inner).SetBackgroundResource(Resource.Color.colorWhite);

            _ID.SetBackgroundResource(Resource.Color.Gen_ButtonGreenText);
            _NumberItems.SetBackgroundResource(Resource.Color.Gen_ButtonGreenText);
            _Number.SetBackgroundResource(Resource.Color.Gen_ButtonGreenText);
        }

        /// <summary>
        /// Only false has an effect: it paints the border with the last background color, which is
        /// the green default until SetBackgroundColor changes it.
        /// </summary>
        public void ShowBorder(bool showBorder)
        {
            if (!showBorder)
                _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSparePartsSorting_border).SetBackgroundResource(_BackgroundColor);
        }

        /// <summary>
        /// Paints the outer border layout and pads it by borderSize dp on every side, 0.5 dp by
        /// default.
        /// </summary>
        public void SetBorder(int borderColor, float borderSize = 0.5f)
        {
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSparePartsSorting_border).SetBackgroundResource(borderColor);
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSparePartsSorting_border).SetPadding(ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize));
        }

        public void SetBorder(int borderColor, double left, double top, double right, double bottom)
        {
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSparePartsSorting_border).SetBackgroundResource(borderColor);
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSparePartsSorting_border).SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }

        /// <summary>
        /// Same as the four-sided SetBorder, but on the inner border layout.
        /// </summary>
        public void SetBorderInner(int borderColor, double left, double top, double right, double bottom)
        {
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSparePartsSorting_border_inner).SetBackgroundResource(borderColor);
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSparePartsSorting_border_inner).SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }

        public void ShowNumberItems(bool showNumberItems)
        {
            if (showNumberItems)
                _NumberItems.Visibility = ViewStates.Visible;
            else
                _NumberItems.Visibility = ViewStates.Gone;

        }

        /// <summary>
        /// color is a resource id. It replaces the text-view colors set in Init as well as the
        /// root's color, so all four views match afterwards.
        /// </summary>
        public void SetBackgroundColor(int color)
        {
            _BackgroundColor = color;
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSparePartsSorting_lt).SetBackgroundResource(_BackgroundColor);
            _ID.SetBackgroundResource(_BackgroundColor);
            _NumberItems.SetBackgroundResource(_BackgroundColor);
            _Number.SetBackgroundResource(_BackgroundColor);
        }

    }
}
