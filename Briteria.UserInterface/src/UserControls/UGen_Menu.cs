/*
 * Sets up the top menu bar. Init inflates it through the base class, paints it with the
 * BriteriaSweetGreen colour resource and wires the home button, which either shows a toast while
 * Globals.saveActivityExecuteChanges is set or returns to MainMenu.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Briteria.UserInterface.Datastore;
using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.UserControls
{
    public class UGen_Menu : UserControl
    {
        private ImageView _Gen_Menu_UndoButton;

        internal UGen_Menu(UActivity activity)
            : base(activity)
        {

        }

        protected override int ClientResourceId()
        {
            return Resource.Layout.Gen_Menu;
        }
        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);
            _containerResourceId = Resource.Id.Gen_Menu;
            View.FindViewById<LinearLayout>(Resource.Id.Gen_Menu).SetBackgroundResource(Resource.Color.BriteriaSweetGreen);
            ImageView _Gen_Menu_HomeButton = View.FindViewById<ImageView>(Resource.Id.Gen_Menu_HomeButton);
            _Gen_Menu_HomeButton.Click += (object o, System.EventArgs e) =>
            {
                // The flag is read at click time, so the outcome follows its value when the button
                // is pressed, not when Init ran.
                if (Globals.saveActivityExecuteChanges)
                {
                    Toast.MakeText(_context, AppResources.Msg_Menu_press_back_to_exit, ToastLength.Long).Show();
                }
                else
                {
                    Intent intent = new Intent(_activity, typeof(MainMenu));
                    // ClearTop brings an existing MainMenu in the task forward and finishes the
                    // activities above it, instead of stacking a new copy.
                    intent.AddFlags(ActivityFlags.ClearTop);
                    _activity.StartActivity(intent);
                    _activity.OverridePendingTransition(Resource.Animation.slide_left_in, Resource.Animation.slide_left_out);
                }
            };
        }
    }
}
