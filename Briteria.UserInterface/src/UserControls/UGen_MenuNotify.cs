/*
 * Drives a bar of five toggle buttons whose on or off state lives in static flags, so the state is
 * shared by every instance and outlives any single view. Init looks up each button's container,
 * image and label, paints the current state, and attaches a click handler that flips the matching
 * flag and repaints. ButtonEnabled1 to ButtonEnabled5 do the painting: on shows the normal
 * drawable and the label, and off shows the disabled drawable and hides the label. OnStart
 * repaints all five from the flags, so a bar picks up changes made through another instance.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Briteria.UserInterface.Datastore;
using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.UserControls
{
    class UGen_MenuNotify : UserControl
    {
        /// <summary>
        /// All five flags start false, so every button is drawn disabled until clicked. Because
        /// they are static, a toggle made in one bar appears in the others once they repaint.
        /// </summary>
        static bool _ButtonMenu1;
        static bool _ButtonMenu2;
        static bool _ButtonMenu3;
        static bool _ButtonMenu4;
        static bool _ButtonMenu5;

        public UGen_MenuNotify(UActivity activity)
            : base(activity)
        {

        }

        protected override int ClientResourceId()
        {
            return Resource.Layout.Gen_MenuNotify;
        }

        /// <summary>
        /// Reads _ButtonMenu1 rather than a parameter, so callers flip the flag before calling. The
        /// label is made Invisible, not Gone, so the bar does not shift when it hides.
        /// </summary>
        private static void ButtonEnabled1(ImageView _Gen_MenuNotify_ImageButton1, TextView _Gen_MenuNotify_TextButton1)
        {
            if (_ButtonMenu1)
            {
                _Gen_MenuNotify_ImageButton1.SetBackgroundResource(Resource.Drawable.War);
                _Gen_MenuNotify_TextButton1.Visibility = ViewStates.Visible;
            }
            else
            {
                _Gen_MenuNotify_ImageButton1.SetBackgroundResource(Resource.Drawable.WarDisable);
                _Gen_MenuNotify_TextButton1.Visibility = ViewStates.Invisible;
            }
        }
        /// <summary>
        /// ButtonEnabled2 to ButtonEnabled5 repeat this scheme, each reading its own flag and
        /// switching between its own normal and disabled drawable.
        /// </summary>
        private static void ButtonEnabled2(ImageView _Gen_MenuNotify_ImageButton2, TextView _Gen_MenuNotify_TextButton2)
        {
            if (_ButtonMenu2)
            {
                _Gen_MenuNotify_ImageButton2.SetBackgroundResource(Resource.Drawable.obs);
                _Gen_MenuNotify_TextButton2.Visibility = ViewStates.Visible;
            }
            else
            {
                _Gen_MenuNotify_ImageButton2.SetBackgroundResource(Resource.Drawable.obsDisable);
                _Gen_MenuNotify_TextButton2.Visibility = ViewStates.Invisible;
            }
        }
        private static void ButtonEnabled3(ImageView _Gen_MenuNotify_ImageButton3, TextView _Gen_MenuNotify_TextButton3)
        {
            if (_ButtonMenu3)
            {
                _Gen_MenuNotify_ImageButton3.SetBackgroundResource(Resource.Drawable.sug);
                _Gen_MenuNotify_TextButton3.Visibility = ViewStates.Visible;
            }
            else
            {
                _Gen_MenuNotify_ImageButton3.SetBackgroundResource(Resource.Drawable.sugDisable);
                _Gen_MenuNotify_TextButton3.Visibility = ViewStates.Invisible;
            }
        }
        private static void ButtonEnabled4(ImageView _Gen_MenuNotify_ImageButton4, TextView _Gen_MenuNotify_TextButton4)
        {
            if (_ButtonMenu4)
            {
                _Gen_MenuNotify_ImageButton4.SetBackgroundResource(Resource.Drawable.don);
                _Gen_MenuNotify_TextButton4.Visibility = ViewStates.Visible;
            }
            else
            {
                _Gen_MenuNotify_ImageButton4.SetBackgroundResource(Resource.Drawable.donDisable);
                _Gen_MenuNotify_TextButton4.Visibility = ViewStates.Invisible;
            }
        }
        private static void ButtonEnabled5(ImageView _Gen_MenuNotify_ImageButton5, TextView _Gen_MenuNotify_TextButton5)
        {
            if (_ButtonMenu5)
            {
                _Gen_MenuNotify_ImageButton5.SetBackgroundResource(Resource.Drawable.pic);
                _Gen_MenuNotify_TextButton5.Visibility = ViewStates.Visible;
            }
            else
            {
                _Gen_MenuNotify_ImageButton5.SetBackgroundResource(Resource.Drawable.picDisable);
                _Gen_MenuNotify_TextButton5.Visibility = ViewStates.Invisible;
            }
        }


        /// <summary>
        /// Each of the five blocks follows the same order: look up the views, paint from the
        /// current flag, then subscribe. Painting before subscribing makes a freshly built bar
        /// match the state left by earlier instances.
        /// </summary>
        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);
            _containerResourceId = Resource.Id.Gen_MenuNotify;

            var menu1 = View.FindViewById<LinearLayout>(Resource.Id.Gen_MenuNotify_ButtonMenu1);
            ImageView _Gen_MenuNotify_ImageButton1 = View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton1);
            TextView _Gen_MenuNotify_TextButton1 = View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton1);
            ButtonEnabled1(_Gen_MenuNotify_ImageButton1, _Gen_MenuNotify_TextButton1);
            // The handler captures this bar's local view references, so it repaints only this bar;
            // other live bars update in OnStart. Flipping before repainting keeps image and flag
            // in step: false becomes true, and then War is shown with its label.
            menu1.Click += (object o, System.EventArgs e) =>
            {
                _ButtonMenu1 = !_ButtonMenu1;
                ButtonEnabled1(_Gen_MenuNotify_ImageButton1, _Gen_MenuNotify_TextButton1);
            };

            var menu2 = View.FindViewById<LinearLayout>(Resource.Id.Gen_MenuNotify_ButtonMenu2);
            ImageView _Gen_MenuNotify_ImageButton2 = View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton2);
            TextView _Gen_MenuNotify_TextButton2 = View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton2);
            ButtonEnabled2(_Gen_MenuNotify_ImageButton2, _Gen_MenuNotify_TextButton2);
            menu2.Click += (object o, System.EventArgs e) =>
            {
                _ButtonMenu2 = !_ButtonMenu2;
                ButtonEnabled2(_Gen_MenuNotify_ImageButton2, _Gen_MenuNotify_TextButton2);
            };

            var menu3 = View.FindViewById<LinearLayout>(Resource.Id.Gen_MenuNotify_ButtonMenu3);
            ImageView _Gen_MenuNotify_ImageButton3 = View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton3);
            TextView _Gen_MenuNotify_TextButton3 = View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton3);
            ButtonEnabled3(_Gen_MenuNotify_ImageButton3, _Gen_MenuNotify_TextButton3);
            menu3.Click += (object o, System.EventArgs e) =>
            {
                _ButtonMenu3 = !_ButtonMenu3;
                ButtonEnabled3(_Gen_MenuNotify_ImageButton3, _Gen_MenuNotify_TextButton3);
            };

            var menu4 = View.FindViewById<LinearLayout>(Resource.Id.Gen_MenuNotify_ButtonMenu4);
            ImageView _Gen_MenuNotify_ImageButton4 = View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton4);
            TextView _Gen_MenuNotify_TextButton4 = View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton4);
            ButtonEnabled4(_Gen_MenuNotify_ImageButton4, _Gen_MenuNotify_TextButton4);
            menu4.Click += (object o, System.EventArgs e) =>
            {
                _ButtonMenu4 = !_ButtonMenu4;
                ButtonEnabled4(_Gen_MenuNotify_ImageButton4, _Gen_MenuNotify_TextButton4);
            };

            var menu5 = View.FindViewById<LinearLayout>(Resource.Id.Gen_MenuNotify_ButtonMenu5);
            ImageView _Gen_MenuNotify_ImageButton5 = View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton5);
            TextView _Gen_MenuNotify_TextButton5 = View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton5);
            ButtonEnabled5(_Gen_MenuNotify_ImageButton5, _Gen_MenuNotify_TextButton5);
            menu5.Click += (object o, System.EventArgs e) =>
            {
                _ButtonMenu5 = !_ButtonMenu5;
                ButtonEnabled5(_Gen_MenuNotify_ImageButton5, _Gen_MenuNotify_TextButton5);
            };
        }

        /// <summary>
        /// Repaints from the static flags without changing them or adding handlers. The views are
        /// looked up again by id rather than reused from Init.
        /// </summary>
        public void OnStart()
        {
            ButtonEnabled1(View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton1),
                View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton1));

            ButtonEnabled2(View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton2),
                View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton2));

            ButtonEnabled3(View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton3),
                View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton3));

            ButtonEnabled4(View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton4),
                View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton4));

            ButtonEnabled5(View.FindViewById<ImageView>(Resource.Id.Gen_MenuNotify_ImageButton5),
                View.FindViewById<TextView>(Resource.Id.Gen_MenuNotify_TextButton5));
        }
    }
}
