/*
 * Base class for the inflated controls. A subclass names its layout through ClientResourceId and
 * Init inflates it into the given parent. The subclass then sets _containerResourceId so
 * SetPadding knows which view to pad. Sizes given in dp are turned into pixels from the View's
 * display density, so these helpers work only once Init has set View.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Briteria.DataBuffer;
using Briteria.Logger;
using Briteria.WebServiceBKGround;
using Activity = Android.App.Activity;
using Exception = System.Exception;
using Thread = System.Threading.Thread;
using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.UserControls
{
    public abstract class UserControl
    {
        public View View { get; set; }
        public View _View { get { return View; } set { View = value; } } // the old version's name of View
        protected UActivity _activity;
        protected Context _context;
        protected int _containerResourceId;
        public ViewGroup ParentLayout { get; protected set; }
        protected const int FilledParams = ViewGroup.LayoutParams.MatchParent;
        protected const int WrapParams = ViewGroup.LayoutParams.WrapContent;


        protected UserControl(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Only the activity's application context is kept, and it is used for inflating and
        /// creating views.
        /// </summary>
        protected UserControl(UActivity activity)
        {
            _activity = activity;
            _context = activity.ApplicationContext;
        }

        protected abstract int ClientResourceId();

        /// <summary>
        /// With attachToRoot true and a non-null parent, Inflate returns the parent itself. View is
        /// then the parent, and FindViewById still finds the inflated children under it. With
        /// false, View is the inflated root. A zero resource id makes the parent itself the View.
        /// </summary>
        public virtual void Init(ViewGroup layout, bool attachToRoot)
        {
            ParentLayout = layout;
            if (ClientResourceId() != 0)
            {
                View = ((LayoutInflater)(_context.GetSystemService("layout_inflater"))).Inflate(ClientResourceId(), ParentLayout, attachToRoot);
            }
            else if (layout != null)
            {
                View = layout;
            }

        }

        /// <summary>
        /// Does nothing until a subclass sets _containerResourceId, which happens in its Init after
        /// base.Init.
        /// </summary>
        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            if (View != null && _containerResourceId != 0)
            {
                View.FindViewById<View>(_containerResourceId).SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
            }
        }

        /// <summary>
        /// The cast truncates. 10 dp at density 1.5 gives 15 px, while 0.5 dp at 1.5 is 0.75 and
        /// gives 0.
        /// </summary>
        protected int ConvertDpToPixels(double dpValue)
        {
            int px = (int)(dpValue * View.Resources.DisplayMetrics.Density);
            return px;
        }

        /// <summary>
        /// Same conversion followed by integer division by 20, so 100 dp at density 2 is 200 px and
        /// gives 10.
        /// </summary>
        protected int ConvertDpToPixelsStorico(double dpValue)
        {
            int px = (int)(dpValue * View.Resources.DisplayMetrics.Density);

            return px/20;
        }

    }
}
