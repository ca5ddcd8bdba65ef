/*
 * Header control that shows a time and a date text and can show an attachment button. SetMenu
 * gives that button an image, makes it visible and, on click, stores the screen point just below
 * the button before forwarding the click to another button. GetPointDisplayMenu returns that
 * point, so the forwarded handler can place a menu under the attachment button. The point is null
 * until the first click.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using Briteria.Resources;

namespace Briteria.Resources.UserControls
{
    class UGen_TimeDate : UserControl
    {
        TextView _Time;
        TextView _Date;
        Button _AddAttachment;

        Point pointDisplayMenu;

        public UGen_TimeDate(UActivity activity)
            : base(activity)
        { }

        protected override int ClientResourceId()
        {
            return Resource.Layout.Gen_TimeDate;
        }

        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);

            _Container = Resource.Id.Gen_TimeDate_Container;

            _Time = _View.FindViewById<TextView>(Resource.Id.Gen_TimeDate_Time);
            _Date = _View.FindViewById<TextView>(Resource.Id.Gen_TimeDate_Date);
            _AddAttachment = _View.FindViewById<Button>(Resource.Id.Gen_TimeDate_AddAttachment);
        }

        public void SetMenu(int image, Button menu)
        {
            _AddAttachment.SetBackgroundResource(image);
            _AddAttachment.Visibility = ViewStates.Visible;
            _AddAttachment.Click += (s, arg) =>
            {
                int[] location = new int[2];
                _AddAttachment.GetLocationOnScreen(location);
                pointDisplayMenu = new Point();
                pointDisplayMenu.X = location[0];
                // A button at screen position (100, 400) with height 48 gives the point (100,
                // 448), its bottom-left corner.
                pointDisplayMenu.Y = location[1] + _AddAttachment.Height;
                menu.PerformClick();
            };
        }

        public Point GetPointDisplayMenu()
        {
            return pointDisplayMenu;
        }

        public void Set(string time, string date)
        {
            _Time.Text = time;
            _Date.Text = date;
        }
    }
}
