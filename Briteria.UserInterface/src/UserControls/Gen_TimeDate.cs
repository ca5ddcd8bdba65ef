/*
 * Shows a time and date pair and an optional menu button. SetMenu turns on the button. On each
 * click it records the screen point just below the button's bottom-left corner, then clicks the
 * given menu button, whose handler can read that point through GetPointDisplayMenu.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.UserControls
{
    internal class UGen_TimeDate : UserControl
    {
        private TextView _Time;
        private TextView _Date;
        private Button _AddAttachment;
        private Point pointDisplayMenu;

        public UGen_TimeDate(UActivity activity) : base(activity)
        {
        }

        protected override int ClientResourceId()
        {
            return Resource.Layout.UserControl_Gen_TimeDate;
        }

        #region Init

        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);

            _containerResourceId = Resource.Id.Gen_TimeDate_Container;

            _Time = View.FindViewById<TextView>(Resource.Id.Gen_TimeDate_Time);
            _Date = View.FindViewById<TextView>(Resource.Id.Gen_TimeDate_Date);
            _AddAttachment = View.FindViewById<Button>(Resource.Id.Gen_TimeDate_AddAttachment);
        }

        #endregion Init

        /// <summary>
        /// image is a drawable resource id used as the button background. Each call adds another
        /// click handler.
        /// </summary>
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
                // Y is the button's top on screen plus its height, so a top of 400 and a height of
                // 48 give 448, just under the button.
                pointDisplayMenu.Y = location[1] + _AddAttachment.Height;
                menu.PerformClick();
            };
        }

        /// <summary>
        /// Null until the button has been clicked once.
        /// </summary>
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
