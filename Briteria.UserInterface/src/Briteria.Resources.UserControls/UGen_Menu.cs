/*
 * Shows the app bar and makes its return image go back to the main menu. Init sets the bar colour
 * and wires the click handler. The handler starts MainMenu with ClearTop, so any activities above
 * an existing MainMenu are closed, then plays a slide animation.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Briteria.Resources.UserControls;
namespace Briteria.Resources.UserControls
{
    class UGen_Menu : UserControl
    {
        private ImageView _Gen_Menu_UndoButton;

        public UGen_Menu(UActivity activity) : base(activity) { }

        //Constructores y metodos
        protected override int ClientResourceId()
        {
            return Resource.Layout.gen_menu;
        }
        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);

            _Container = Resource.Id.gen_menu_group_main;
            _View.FindViewById<LinearLayout>(Resource.Id.gen_menu_group_main).SetBackgroundResource(Resource.Color.appBar);

            _View.FindViewById<ImageView>(Resource.Id.gen_menu_image_return).Click += (o, e) => {

                Intent backToMenu = new Intent(_Activity,typeof(Resources.Pages.MainMenu));
                backToMenu.AddFlags(ActivityFlags.ClearTop);
                // OverridePendingTransition is called right after StartActivity so the slide
                // applies to this transition.
                _Activity.StartActivity(backToMenu);
                _Activity.OverridePendingTransition(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right);
            };
        }
    }
}
