/*
 * Wraps an inflated combo-box layout that has a button area and a list area, where separately
 * built UGen_ListItemButton items are placed. Init must run first. It inflates the layout, records
 * the container id that the base SetPadding uses, and caches both areas. SetButton and AddList
 * then pass those areas to each item's Init.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Briteria.DataBuffer;
using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.UserControls
{
    internal class _UGen_ComboBox : UserControl
    {
        private LinearLayout _Gen_ComboBox_Button;
        private LinearLayout _Gen_ComboBox_List;

        /// <summary>
        /// Holds a color resource id, not a color value. Init sets it to white and
        /// SetBackgroundColor replaces it.
        /// </summary>
        private int _BackgroundColor;

        public _UGen_ComboBox(UActivity activity) : base(activity)
        {
            
        }

        protected override int ClientResourceId()
        {
            return Resource.Layout.UserControl_Gen_ComboBox;
        }

        #region Init

        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);

            _containerResourceId = Resource.Id.Gen_ComboBox_Container;

            _BackgroundColor = Resource.Color.white;

            _Gen_ComboBox_Button = View.FindViewById<LinearLayout>(Resource.Id.Gen_ComboBox_Button);
            _Gen_ComboBox_List = View.FindViewById<LinearLayout>(Resource.Id.Gen_Combobox_List);
        }

        public void SetButton(UGen_ListItemButton itemButton)
        {
            itemButton.Init(_Gen_ComboBox_Button);
        }

        public void AddList(UGen_ListItemButton itemButton)
        {
            itemButton.Init(_Gen_ComboBox_List);
        }

        /// <summary>
        /// The argument goes to SetBackgroundResource, so it must be a resource id such as
        /// Resource.Color.white, and View must already exist.
        /// </summary>
        public void SetBackgroundColor(int color)
        {
            _BackgroundColor = color;
            View.FindViewById<LinearLayout>(Resource.Id.Gen_ComboBox_Container).SetBackgroundResource(_BackgroundColor);
        }

        #endregion Init

    }
}
