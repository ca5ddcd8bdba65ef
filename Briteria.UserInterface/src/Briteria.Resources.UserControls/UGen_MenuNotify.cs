/*
 * Row of five notification toggle buttons. Each button's on/off state lives in a static flag, so
 * it is shared by every instance and survives when a new screen builds its own copy. Init inflates
 * the row, paints each button from its flag and attaches a click handler that flips the flag and
 * repaints that button. OnStart repaints all five from the flags without adding handlers, bringing
 * the views back in step with state changed elsewhere.
 */
using System;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Briteria.BusinessLogic;

namespace Briteria.Resources.UserControls
{
    /// <summary>
    /// Hosted by a UActivity; the activity is passed to the base class, which uses it for the
    /// inflation context.
    /// </summary>
    class UGen_MenuNotify : UserControl
    {
        /// <summary>
        /// One flag per button, all off at start. Because they are static, toggling on one screen
        /// shows up on the next screen's row once Init or OnStart repaints it.
        /// </summary>
        static bool _ButtonMenu1 = false;
        static bool _ButtonMenu2 = false;
        static bool _ButtonMenu3 = false;
        static bool _ButtonMenu4 = false;
        static bool _ButtonMenu5 = false;

        public UGen_MenuNotify(UActivity activity)
            : base(activity)
        { }

        protected override int ClientResourceId()
        {
            return Resource.Layout.Gen_MenuNotify;
        }

        /// <summary>
        /// When on, the button gets the active alert drawable and its label is shown. When off, it
        /// gets the "_n" drawable and the label becomes Invisible, which keeps its space so the row
        /// does not shift.
        /// </summary>
        static void ButtonEnabled1(ImageView _Gen_MenuNotify_ImageButton1, TextView _Gen_MenuNotify_TextButton1)
        {
            if (_ButtonMenu1)
            {
                _Gen_MenuNotify_ImageButton1.SetBackgroundResource(Resource.Drawable.Menu_notify_alert);
                _Gen_MenuNotify_TextButton1.Visibility = ViewStates.Visible;
            }
            else
            {
                _Gen_MenuNotify_ImageButton1.SetBackgroundResource(Resource.Drawable.Menu_notify_alert_n);
                _Gen_MenuNotify_TextButton1.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Same on/off painting as the first button, using the add drawables and the second flag.
        /// </summary>
        static void ButtonEnabled2(ImageView _Gen_MenuNotify_ImageButton2, TextView _Gen_MenuNotify_TextButton2)
        {
            if (_ButtonMenu2)
            {
                _Gen_MenuNotify_ImageButton2.SetBackgroundResource(Resource.Drawable.Menu_notify_add);
                _Gen_MenuNotify_TextButton2.Visibility = ViewStates.Visible;
            }
            else
            {
                _Gen_MenuNotify_ImageButton2.SetBackgroundResource(Resource.Drawable.Menu_notify_add_n);
                _Gen_MenuNotify_TextButton2.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Same painting for the third button, using the edit drawables.
        /// </summary>
        static void ButtonEnabled3(ImageView _Gen_MenuNotify_ImageButton3, TextView _Gen_MenuNotify_TextButton3)
        {
            if (_ButtonMenu3)
            {
                _Gen_MenuNotify_ImageButton3.SetBackgroundResource(Resource.Drawable.Menu_notify_edit);
                _Gen_MenuNotify_TextButton3.Visibility = ViewStates.Visible;
            }
            else
            {
                _Gen_MenuNotify_ImageButton3.SetBackgroundResource(Resource.Drawable.Menu_notify_edit_n);
                _Gen_MenuNotify_TextButton3.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Same painting for the fourth button, using the cross drawables.
        /// </summary>
        static void ButtonEnabled4(ImageView _Gen_MenuNotify_ImageButton4, TextView _Gen_MenuNotify_TextButton4)
        {
            if (_ButtonMenu4)
            {
                _Gen_MenuNotify_ImageButton4.SetBackgroundResource(Resource.Drawable.Menu_notify_cross);
                _Gen_MenuNotify_TextButton4.Visibility = ViewStates.Visible;
            }
            else
            {
                _Gen_MenuNotify_ImageButton4.SetBackgroundResource(Resource.Drawable.Menu_notify_cross_n);
                _Gen_MenuNotify_TextButton4.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Same painting for the fifth button, using the message drawables.
        /// </summary>
        static void ButtonEnabled5(ImageView _Gen_MenuNotify_ImageButton5, TextView _Gen_MenuNotify_TextButton5)
        {
            if (_ButtonMenu5)
            {
                _Gen_MenuNotify_ImageButton5.SetBackgroundResource(Resource.Drawable.Menu_notify_message);
                _Gen_MenuNotify_TextButton5.Visibility = ViewStates.Visible;
            }
            else
            {
                _Gen_MenuNotify_ImageButton5.SetBackgroundResource(Resource.Drawable.Menu_notify_message_n);
                _Gen_MenuNotify_TextButton5.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// The base call inflates Gen_MenuNotify into the given layout, so _View is set before any
        /// of the lookups below.
        /// </summary>
        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);

            // Sets the view that SetPadding applies padding to.
            _Container = Resource.Id.Gen_MenuNotify_Container;

            LinearLayout _Gen_MenuNotify_LayoutButton1 = _View.FindViewById<LinearLayout>(Resource.Id.Gen_MenuNotify_LayoutButton1);
            ImageView _Gen_MenuNotify_ImageButton1 = _View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton1);
            TextView _Gen_MenuNotify_TextButton1 = _View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton1);

            // Painting before the handler is attached shows the stored state at once. A flag left
            // on by an earlier screen appears as on.
            ButtonEnabled1(_Gen_MenuNotify_ImageButton1, _Gen_MenuNotify_TextButton1);

            // The whole layout area is the click target, not just the image. Two taps turn the
            // flag on and then off, repainting after each tap.
            _Gen_MenuNotify_LayoutButton1.Click += (object o, EventArgs e) =>
            {
                _ButtonMenu1 = !_ButtonMenu1;
                ButtonEnabled1(_Gen_MenuNotify_ImageButton1, _Gen_MenuNotify_TextButton1);
            };

            LinearLayout _Gen_MenuNotify_LayoutButton2 = _View.FindViewById<LinearLayout>(Resource.Id.Gen_MenuNotify_LayoutButton2);
            ImageView _Gen_MenuNotify_ImageButton2 = _View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton2);
            TextView _Gen_MenuNotify_TextButton2 = _View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton2);

            ButtonEnabled2(_Gen_MenuNotify_ImageButton2, _Gen_MenuNotify_TextButton2);

            // Second button: same paint-then-toggle wiring as the first.
            _Gen_MenuNotify_LayoutButton2.Click += (object o, EventArgs e) =>
            {
                _ButtonMenu2 = !_ButtonMenu2;
                ButtonEnabled2(_Gen_MenuNotify_ImageButton2, _Gen_MenuNotify_TextButton2);
            };

            LinearLayout _Gen_MenuNotify_LayoutButton3 = _View.FindViewById<LinearLayout>(Resource.Id.Gen_MenuNotify_LayoutButton3);
            ImageView _Gen_MenuNotify_ImageButton3 = _View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton3);
            TextView _Gen_MenuNotify_TextButton3 = _View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton3);

            ButtonEnabled3(_Gen_MenuNotify_ImageButton3, _Gen_MenuNotify_TextButton3);

            // Third button: same wiring.
            _Gen_MenuNotify_LayoutButton3.Click += (object o, EventArgs e) =>
            {
                _ButtonMenu3 = !_ButtonMenu3;
                ButtonEnabled3(_Gen_MenuNotify_ImageButton3, _Gen_MenuNotify_TextButton3);
            };

            LinearLayout _Gen_MenuNotify_LayoutButton4 = _View.FindViewById<LinearLayout>(Resource.Id.Gen_MenuNotify_LayoutButton4);
            ImageView _Gen_MenuNotify_ImageButton4 = _View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton4);
            TextView _Gen_MenuNotify_TextButton4 = _View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton4);

            ButtonEnabled4(_Gen_MenuNotify_ImageButton4, _Gen_MenuNotify_TextButton4);

            // Fourth button: same wiring.
            _Gen_MenuNotify_LayoutButton4.Click += (object o, EventArgs e) =>
            {
                _ButtonMenu4 = !_ButtonMenu4;
                ButtonEnabled4(_Gen_MenuNotify_ImageButton4, _Gen_MenuNotify_TextButton4);
            };

            LinearLayout _Gen_MenuNotify_LayoutButton5 = _View.FindViewById<LinearLayout>(Resource.Id.Gen_MenuNotify_LayoutButton5);
            ImageView _Gen_MenuNotify_ImageButton5 = _View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton5);
            TextView _Gen_MenuNotify_TextButton5 = _View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton5);

            ButtonEnabled5(_Gen_MenuNotify_ImageButton5, _Gen_MenuNotify_TextButton5);

            // Fifth button: same wiring.
            _Gen_MenuNotify_LayoutButton5.Click += (object o, EventArgs e) =>
            {
                _ButtonMenu5 = !_ButtonMenu5;
                ButtonEnabled5(_Gen_MenuNotify_ImageButton5, _Gen_MenuNotify_TextButton5);
            };
        }

        /// <summary>
        /// Looks the views up again and repaints all five from the static flags. It needs Init to
        /// have set _View first.
        /// </summary>
        public void OnStart()
        {
            ImageView _Gen_MenuNotify_ImageButton1 = _View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton1);
            TextView _Gen_MenuNotify_TextButton1 = _View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton1);

            ButtonEnabled1(_Gen_MenuNotify_ImageButton1, _Gen_MenuNotify_TextButton1);

            ImageView _Gen_MenuNotify_ImageButton2 = _View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton2);
            TextView _Gen_MenuNotify_TextButton2 = _View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton2);

            ButtonEnabled2(_Gen_MenuNotify_ImageButton2, _Gen_MenuNotify_TextButton2);

            ImageView _Gen_MenuNotify_ImageButton3 = _View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton3);
            TextView _Gen_MenuNotify_TextButton3 = _View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton3);

            ButtonEnabled3(_Gen_MenuNotify_ImageButton3, _Gen_MenuNotify_TextButton3);

            ImageView _Gen_MenuNotify_ImageButton4 = _View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton4);
            TextView _Gen_MenuNotify_TextButton4 = _View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton4);

            ButtonEnabled4(_Gen_MenuNotify_ImageButton4, _Gen_MenuNotify_TextButton4);

            ImageView _Gen_MenuNotify_ImageButton5 = _View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton5);
            TextView _Gen_MenuNotify_TextButton5 = _View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton5);

            ButtonEnabled5(_Gen_MenuNotify_ImageButton5, _Gen_MenuNotify_TextButton5);
        }
    }
}
