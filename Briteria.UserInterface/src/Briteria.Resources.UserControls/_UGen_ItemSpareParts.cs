/*
 * Shows one spare-part line inside nested border and inner-border layouts. The line has an id, an
 * editable item count, a number, a description and an optional arrow image. Init finds the child
 * views, and the setters write into them afterwards. The button color chosen with
 * SetBackgroundColor is remembered so that ShowBorder(false) can paint the border in the same
 * color. The two Set overloads fill the line in one call: one with the count field hidden, one
 * with it shown.
 */
using System;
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
    internal class _UGen_ItemSpareParts : UserControl
    {
        private TextView _ID;
        private EditText _NumberItems;
        private TextView _Number;
        private TextView _Description;
        private ImageView _Arrow;
        private int _BackgroundColor;
        private int _ButtonColor;



        public _UGen_ItemSpareParts(UActivity activity)
            : base(activity)
        {
        }

        protected override int ClientResourceId()
        {
            return Resource.Layout.Gen_ItemSpareParts;
        }

        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);

            _Container =  Resource.Id.Gen_ItemSpareParts_lt;
            _BackgroundColor = Resource.Color.Gen_ButtonGreenBackground;
            _ButtonColor = 2131034117;


            _ID = _View.FindViewById<TextView>(Resource.Id.Gen_ItemSpareParts_ID);
            _NumberItems = _View.FindViewById<EditText>(Resource.Id.Gen_ItemSpareParts_NumberItems);
            _Number = _View.FindViewById<TextView>(Resource.Id.Gen_ItemSpareParts_Number);
            _Description = _View.FindViewById<TextView>(Resource.Id.Gen_ItemSpareParts_Description);
            _Arrow = _View.FindViewById<ImageView>(Resource.Id.Gen_ItemSpareParts_Arrow);
        }



        /// <summary>
        /// Only false has an effect: the border layout is painted with the current button color.
        /// Passing true leaves the border as it is.
        /// </summary>
        public void ShowBorder(bool showBorder)
        {
            if (!showBorder)
                _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSpareParts_border).SetBackgroundResource(_ButtonColor);
        }

        /// <summary>
        /// Paints the outer border layout and pads it by borderSize dp on each side. The padding
        /// insets the content, so the border's background shows as an edge that wide (0.5 dp by
        /// default).
        /// </summary>
        public void SetBorder(int borderColor, float borderSize =0.5f)
        {
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSpareParts_border).SetBackgroundResource(borderColor);
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSpareParts_border).SetPadding(ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize));
        }

        /// <summary>
        /// Same as the other overload, but each side's width in dp is given on its own.
        /// </summary>
        public void SetBorder(int borderColor, double left, double top, double right, double bottom)
        {
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSpareParts_border).SetBackgroundResource(borderColor);
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSpareParts_border).SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }

        /// <summary>
        /// Works like SetBorder, but on the inner border layout inside the outer one.
        /// </summary>
        public void SetBorderInner(int borderColor, double left, double top, double right, double bottom)
        {
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSpareParts_border_inner).SetBackgroundResource(borderColor);
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSpareParts_border_inner).SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }

        public void SetID(string id)
        {
            _ID.Text = id;
        }

        public void ShowNumberItems(bool showNumberItems)
        {
            if (showNumberItems)
                _NumberItems.Visibility = ViewStates.Visible;
            else
                _NumberItems.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// An empty or null field counts as 0. Otherwise the text is parsed with Convert.ToInt32,
        /// so "12" gives 12. Text that is not a whole number throws FormatException, and text
        /// outside the int range throws OverflowException.
        /// </summary>
        public int GetNumberItems()
        {
            if (string.IsNullOrEmpty(_NumberItems.Text))
                return 0;
            return Convert.ToInt32(_NumberItems.Text);
        }

        /// <summary>
        /// Always shows the count field. A null count leaves it empty, which GetNumberItems then
        /// reads as 0.
        /// </summary>
        public void SetNumberItems(Nullable<int> numberItems)
        {
            ShowNumberItems(true);
            if (numberItems == null)
                _NumberItems.Text = string.Empty;
            else
                _NumberItems.Text = numberItems.ToString();
        }

        public void SetNumber(string number)
        {
            _Number.Text = number;
        }

        public void SetDescription(string description)
        {
            _Description.Text = description;
        }

        /// <summary>
        /// 0 means no image and hides the arrow. Any other value is used as a drawable resource id.
        /// </summary>
        public void SetArrowImage(int arrow = 0)
        {
            if (arrow == 0)
                _Arrow.Visibility = ViewStates.Gone;
            else {
                _Arrow.Visibility = ViewStates.Visible;
                _Arrow.SetImageResource(arrow);
            }
        }

        /// <summary>
        /// For lines without a count: the count field is hidden rather than cleared.
        /// </summary>
        public void Set(string id, string number, string description)
        {
            SetID(id);
            ShowNumberItems(false);
            SetNumber(number);
            SetDescription(description);
        }

        public void Set(string id, Nullable<int> numberItems, string number, string description)
        {
            SetID(id);
            SetNumberItems(numberItems);
            SetNumber(number);
            SetDescription(description);
        }

        /// <summary>
        /// With isButton, the color resource is remembered for ShowBorder and painted on all five
        /// child views. Otherwise it is remembered as the background and painted on the root layout
        /// only.
        /// </summary>
        public void SetBackgroundColor(int color, bool isButton = true)
        {
            if(isButton)
            {
                _ButtonColor = color;
                _View.FindViewById<TextView>(Resource.Id.Gen_ItemSpareParts_ID).SetBackgroundResource(_ButtonColor);
                _View.FindViewById<EditText>(Resource.Id.Gen_ItemSpareParts_NumberItems).SetBackgroundResource(_ButtonColor);
                _View.FindViewById<TextView>(Resource.Id.Gen_ItemSpareParts_Number).SetBackgroundResource(_ButtonColor);
                _View.FindViewById<TextView>(Resource.Id.Gen_ItemSpareParts_Description).SetBackgroundResource(_ButtonColor);
                _View.FindViewById<ImageView>(Resource.Id.Gen_ItemSpareParts_Arrow).SetBackgroundResource(_ButtonColor);
            }
            else {
                _BackgroundColor = color;
                _View.FindViewById<LinearLayout>(Resource.Id.Gen_ItemSpareParts_lt).SetBackgroundResource(_BackgroundColor);
            }
        }

    }
}
