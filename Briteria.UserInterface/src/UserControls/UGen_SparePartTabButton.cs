using Android.Views;
using Android.Widget;
using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.UserControls
{
    // What the spare parts gallery is opened for; it chooses the tab buttons pressed at start.
    public enum SparePartView
    {
        Default,
        SuggestedMode,
        ActivityToPerform,
        ActivityPause,
        ActivityRunning,
        ActivityFinished,
        GenericSparePart,
        Ride
    }

    // The four toggle buttons (asset, generic, suggested, used) over the spare parts gallery.
    internal class UGen_SparePartTabButton : UserControl
    {
        /// <summary>
        /// Index i in these arrays is button i+1, and _clicked follows the same order.
        /// </summary>
        private readonly int[] _containers = { Resource.Id.button1_container, Resource.Id.button2_container, Resource.Id.button3_container, Resource.Id.button4_container };
        private readonly int[] _images = { Resource.Id.button1_image, Resource.Id.button2_image, Resource.Id.button3_image, Resource.Id.button4_image };
        private readonly int[] _texts = { Resource.Id.button1_text, Resource.Id.button2_text, Resource.Id.button3_text, Resource.Id.button4_text };
        private readonly bool[] _clicked = new bool[4];

        public bool Button1IsClick => _clicked[0];
        public bool Button2IsClick => _clicked[1];
        public bool Button3IsClick => _clicked[2];
        public bool Button4IsClick => _clicked[3];
        public bool EnableButton3 { get; private set; }
        public bool EnableButton4 { get; private set; }

        public UGen_SparePartTabButton(UActivity activity) : base(activity)
        {
        }

        protected override int ClientResourceId()
        {
            return Resource.Layout.UGen_SparePartTabButton;
        }

        public override void Init(ViewGroup layout, bool attachToRoot)
        {
            base.Init(layout, attachToRoot);
            for (int i = 0; i < _containers.Length; i++)
            {
                // A copy per pass: otherwise the lambdas would all share i and see 4 after the
                // loop.
                int index = i;
                View.FindViewById<LinearLayout>(_containers[i]).Click += delegate
                {
                    // Buttons toggle freely; several, or none, may be pressed at once.
                    _clicked[index] = !_clicked[index];
                    Refresh();
                };
            }
        }

        public void SetButton1(int image, string text) => SetButton(0, image, text);
        public void SetButton2(int image, string text) => SetButton(1, image, text);
        public void SetButton3(int image, string text) => SetButton(2, image, text);
        public void SetButton4(int image, string text) => SetButton(3, image, text);

        private void SetButton(int index, int image, string text)
        {
            View.FindViewById<ImageView>(_images[index]).SetImageResource(image);
            View.FindViewById<TextView>(_texts[index]).Text = text;
        }

        public void SetTextStyle(int textStyle)
        {
            foreach (var text in _texts)
                View.FindViewById<TextView>(text).SetTextAppearance(_context, textStyle);
        }

        public void SetInitialViewType(SparePartView viewType)
        {
            // ActivityRunning thus shows buttons 3 and 4 with only button 1 pressed;
            // ActivityFinished presses buttons 1 and 4.
            bool activity = viewType == SparePartView.ActivityToPerform || viewType == SparePartView.ActivityPause
                || viewType == SparePartView.ActivityRunning || viewType == SparePartView.ActivityFinished;
            EnableButton3 = activity || viewType == SparePartView.SuggestedMode;
            EnableButton4 = activity;
            // "suggested" and "used" narrow the asset list (the ride's parts): an activity starts on that list; a running one
            // shows all of it, so that usages can be entered, a finished one what was used
            _clicked[0] = activity || viewType == SparePartView.Ride || viewType == SparePartView.Default;
            _clicked[1] = viewType == SparePartView.GenericSparePart;
            _clicked[2] = viewType == SparePartView.SuggestedMode || viewType == SparePartView.ActivityToPerform || viewType == SparePartView.ActivityPause;
            _clicked[3] = viewType == SparePartView.ActivityFinished;
            Refresh();
        }

        /// <summary>
        /// Hidden buttons keep their pressed state. Pressed buttons are orange and the others light
        /// gray.
        /// </summary>
        private void Refresh()
        {
            for (int i = 0; i < _containers.Length; i++)
            {
                var container = View.FindViewById<LinearLayout>(_containers[i]);
                container.Visibility = (i == 2 && !EnableButton3) || (i == 3 && !EnableButton4) ? ViewStates.Gone : ViewStates.Visible;
                container.SetBackgroundColor(_clicked[i] ? Android.Graphics.Color.Orange : Android.Graphics.Color.LightGray);
            }
        }
    }
}
