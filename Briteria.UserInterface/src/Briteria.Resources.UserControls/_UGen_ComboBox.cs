/*
 * Puts item buttons into one of two LinearLayouts found in the inflated layout: a button area and
 * a list area. Init must run before SetButton or AddList, because those methods hand the stored
 * container to each item's own Init. Each AddList call adds another item to the list area.
 * SetBackgroundColor repaints the root layout with a color resource.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Rides.Utils.Logger;

namespace Briteria.Resources.UserControls
{
    internal class _UGen_ComboBox : UserControl
    {
        private LinearLayout _Gen_ComboBox_Button;
        private LinearLayout _Gen_ComboBox_List;
        private int _BackgroundColor;

        public _UGen_ComboBox(UActivity activity)
            : base(activity)
        {
        }

        protected override int ClientResourceId()
        {
            return Resource.Layout.Gen_ComboBox;
        }

        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);

            _Container = Resource.Id.Gen_ComboBox_lt;
            // This default is only stored here. Nothing paints the root until SetBackgroundColor
            // is called.
            _BackgroundColor = Resource.Color.Gen_ButtonGreenBackground;
            
            _Gen_ComboBox_Button = _View.FindViewById<LinearLayout>(Resource.Id.Gen_ComboBox_Button);
            _Gen_ComboBox_List = _View.FindViewById<LinearLayout>(Resource.Id.Gen_ComboBox_List);
            
        }

        /// <summary>
        /// The item attaches itself through its own Init with this control's button area as its
        /// parent.
        /// </summary>
        public void SetButton(UGen_ListItemButton itemButton)
        {
            itemButton.Init(_Gen_ComboBox_Button);
        }

        public void AddList(UGen_ListItemButton itemButton)
        {
            itemButton.Init(_Gen_ComboBox_List);
        }

        /// <summary>
        /// color is a resource id. It is saved and applied to the root layout at once.
        /// </summary>
        public void SetBackgroundColor(int color)
        {
            _BackgroundColor = color;
            _View.FindViewById<LinearLayout>(Resource.Id.Gen_ComboBox_lt).SetBackgroundResource(_BackgroundColor);
        }

    }
}
