/*
 * Binds one list row for an activity, framed by a border. The row shows the date, a circle in the
 * priority's colour, the group, the name, an optional status icon and an arrow. Init either
 * prepares an inflated layout through the base class or adopts a view passed in; both set the
 * colour resource ids that later calls use. The Set overloads fill the row in one call, and
 * LoadOthersConfiguration turns it into a single text row for loading older items.
 */
using System;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using Briteria.BusinessLogic;
using Briteria.DataLogic;
using rides.protocol;
using Briteria.UIEntities;
using Android.Graphics.Drawables;
using Java.Lang;
using Android.Graphics;
using Android.Net.Wifi;
using Briteria.UserInterface.Pages;
using Android.Graphics.Drawables.Shapes;
using System.Globalization;

namespace Briteria.UserInterface.UserControls
{
    class UGen_ItemActivity : UserControl
    {
        //Constructores
        public UGen_ItemActivity(UActivity activity) : base(activity) { }
        public UGen_ItemActivity(Context context) : base(context) { }
        /// <summary>
        /// Both hold colour resource ids, which are passed to SetBackgroundResource rather than
        /// used as colours directly.
        /// </summary>
        private int _BackgroundColor;
        private int _ButtonColor;
        //Constructores y metodos
        protected override int ClientResourceId()
        {
            return Resource.Layout.gen_item_activity;
        }
        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);

            _containerResourceId = Resource.Id.gen_itemActivity_group_main;
            _BackgroundColor = Resource.Color.appBgColor;
            _ButtonColor = Resource.Color.gen_itemActivity_bg;
        }
        /// <summary>
        /// Takes an existing view without calling base.Init, so the row can be bound again; only
        /// _View, the container id and the colour ids are set.
        /// </summary>
        public void Init(View convertView)
        {
            _View = convertView;
            _containerResourceId = Resource.Id.gen_itemActivity_group_main;
            _BackgroundColor = Resource.Color.appBgColor;
            _ButtonColor = Resource.Color.gen_itemActivity_bg;
        }
        /// <summary>
        /// Passing false paints the border group in the background colour so the frame blends in;
        /// true changes nothing and keeps whatever border was set.
        /// </summary>
        public void ShowBorder(bool showBorder)
        {
            if (!showBorder)
            {
                _View.FindViewById<LinearLayout>(Resource.Id.gen_itemActivity_group_border).SetBackgroundResource(_BackgroundColor);
            }
        }
        /// <summary>
        /// The border is the group's background showing through its padding, so borderSize in dp is
        /// the frame width on every side. Unlike the four-side overload, this one leaves
        /// _ButtonColor unchanged.
        /// </summary>
        public void SetBorder(int borderColor, float borderSize = 0.5f)
        {
            _View.FindViewById<LinearLayout>(Resource.Id.gen_itemActivity_group_border).SetBackgroundResource(borderColor);
            _View.FindViewById<LinearLayout>(Resource.Id.gen_itemActivity_group_border).SetPadding(ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize));
        }
        public void SetBorder(int borderColor, double left, double top, double right, double bottom)
        {
            _ButtonColor = borderColor;
            _View.FindViewById<LinearLayout>(Resource.Id.gen_itemActivity_group_border).SetBackgroundResource(_ButtonColor);
            _View.FindViewById<LinearLayout>(Resource.Id.gen_itemActivity_group_border).SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }
        /// <summary>
        /// Frames the date group the same way, with its own colour and side widths.
        /// </summary>
        public void SetBorderInner(int borderColor, double left, double top, double right, double bottom)
        {
            _View.FindViewById<RelativeLayout>(Resource.Id.gen_itemActivity_group_date).SetBackgroundResource(borderColor);
            _View.FindViewById<RelativeLayout>(Resource.Id.gen_itemActivity_group_date).SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }

        public void ShowStatus(bool showActivityStatus)
        {
            if (showActivityStatus)
            {
                _View.FindViewById<ImageView>(Resource.Id.gen_itemActivity_image_activityStatus).Visibility = ViewStates.Visible;
            }
            else
            {
                _View.FindViewById<ImageView>(Resource.Id.gen_itemActivity_image_activityStatus).Visibility = ViewStates.Gone;
            }
        }
        /// <summary>
        /// Setting an icon also shows it, so the Set overload with a status needs no ShowStatus
        /// call.
        /// </summary>
        public void SetStatusImage(int Status)
        {
            _View.FindViewById<ImageView>(Resource.Id.gen_itemActivity_image_activityStatus).SetImageResource(Status);
            _View.FindViewById<ImageView>(Resource.Id.gen_itemActivity_image_activityStatus).Visibility = ViewStates.Visible;
        }
        public void SetDate(DateTime date)
        {
            // Invariant culture keeps English month names: 5 March gives "Mar 05".
            _View.FindViewById<TextView>(Resource.Id.gen_itemActivity_text_day).Text = date.ToString("MMM dd", CultureInfo.InvariantCulture);
        }
        public void SetPriorityImage(UrgencyCode priority)
        {
            // priority.Color is read as RRGGBB hex: "FF8000" gives red 255, green 128, blue 0. A
            // string shorter than six characters or with non-hex digits makes Substring or Convert
            // throw. The circle is centred at 64 dp with radius 64 dp, so it fills the 128 dp
            // square.
            Bitmap bmp = Bitmap.CreateBitmap(ConvertDpToPixels(128), ConvertDpToPixels(128), Bitmap.Config.Argb8888);
            Paint paint = new Paint();
            paint.AntiAlias = true;
            paint.Color = new Color(System.Convert.ToInt32(priority.Color.Substring(0, 2), 16), System.Convert.ToInt32(priority.Color.Substring(2, 2), 16), System.Convert.ToInt32(priority.Color.Substring(4, 2), 16));
            Canvas canvas = new Canvas(bmp);
            canvas.DrawCircle(ConvertDpToPixels(64), ConvertDpToPixels(64), ConvertDpToPixels(64), paint);

            _View.FindViewById<ImageView>(Resource.Id.gen_itemActivity_image_priority).SetAdjustViewBounds(true);
            _View.FindViewById<ImageView>(Resource.Id.gen_itemActivity_image_priority).SetImageBitmap(bmp);
        }
        public void LoadOthersConfiguration()
        {
            // Reuses the row as a load-more entry: only the name text shows, and Set(string) hides
            // the status icon.
            Set("Load Older activities");
            _View.FindViewById<TextView>(Resource.Id.gen_itemActivity_text_day).Visibility = ViewStates.Gone;
            _View.FindViewById<TextView>(Resource.Id.gen_itemActivity_text_group).Visibility = ViewStates.Gone;
            _View.FindViewById<TextView>(Resource.Id.gen_itemActivity_text_name).Visibility = ViewStates.Visible;
        }
        public void SetGroup(string group)
        {
            _View.FindViewById<TextView>(Resource.Id.gen_itemActivity_text_group).Text = group;
        }
        public void SetName(string name)
        {
            _View.FindViewById<TextView>(Resource.Id.gen_itemActivity_text_name).Text = name;
        }
        public void SetArrowImage(int arrow)
        {
            _View.FindViewById<ImageView>(Resource.Id.gen_itemActivity_image_arrow).SetImageResource(arrow);
        }
        /// <summary>
        /// Hides the status icon, then fills the date, the priority circle, the group and the name;
        /// the overload with Status shows the icon instead.
        /// </summary>
        public void Set(DateTime date, UrgencyCode priority, string group, string name)
        {
            ShowStatus(false);
            SetDate(date);
            SetPriorityImage(priority);
            SetGroup(group);
            SetName(name);
        }
        public void Set(string name)
        {
            ShowStatus(false);
            SetName(name);
        }
        public void Set(int Status, DateTime date, UrgencyCode priority, string group, string name)
        {
            SetStatusImage(Status);
            SetDate(date);
            SetPriorityImage(priority);
            SetGroup(group);
            SetName(name);
        }

        /// <summary>
        /// isButton true stores the colour and paints each child view of the row; false stores it
        /// as the background colour and paints the main group.
        /// </summary>
        public void SetBackgroundColor(int color, bool isButton = true)
        {
            if (isButton)
            {
                _ButtonColor = color;
                _View.FindViewById<ImageView>(Resource.Id.gen_itemActivity_image_activityStatus).SetBackgroundResource(_ButtonColor);
                _View.FindViewById<TextView>(Resource.Id.gen_itemActivity_text_day).SetBackgroundResource(_ButtonColor);
                _View.FindViewById<ImageView>(Resource.Id.gen_itemActivity_image_priority).SetBackgroundResource(_ButtonColor);
                _View.FindViewById<TextView>(Resource.Id.gen_itemActivity_text_group).SetBackgroundResource(_ButtonColor);
                _View.FindViewById<TextView>(Resource.Id.gen_itemActivity_text_name).SetBackgroundResource(_ButtonColor);
                _View.FindViewById<ImageView>(Resource.Id.gen_itemActivity_image_arrow).SetBackgroundResource(_ButtonColor);
            }
            else
            {
                _BackgroundColor = color;
                _View.FindViewById<LinearLayout>(Resource.Id.gen_itemActivity_group_main).SetBackgroundResource(_BackgroundColor);
            }
        }

    }
}
