/*
 * Base for controls inflated from a layout resource. Init inflates ClientResourceId into the given
 * layout, or uses the layout itself when the id is 0. SetPadding converts dp values to pixels and
 * applies them to the view whose id a subclass stores in _Container. Conversion reads _View's
 * resources, so padding needs Init to have set _View first.
 */
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Briteria.Resources.UserControls
{
    abstract class UserControl
    {
        protected UActivity _Activity;
        protected Context _Context;
        protected ViewGroup _Layout;
        protected int _Container;

        public View _View { get; set; }

        protected abstract int ClientResourceId();

        /// <summary>
        /// With this constructor, _Activity stays null.
        /// </summary>
        public UserControl(Context context)
        {
            _Context = context;
        }

        public UserControl(UActivity activity)
        {
            _Activity = activity;
            _Context = activity.ApplicationContext;
        }

        public virtual void Init(ViewGroup layout, bool attachToRoot)
        {
            _Layout = layout;
            if (ClientResourceId() != 0)
            {
                LayoutInflater _Inflater = (LayoutInflater)_Context.GetSystemService(Context.LayoutInflaterService);
                _View = _Inflater.Inflate(ClientResourceId(), _Layout, attachToRoot);
            }
            else if (layout != null)
            {
                // With no resource id and a null layout, _View keeps its previous value.
                _View = layout;
            }
        }

        public ViewGroup Layout
        {
            get
            {
                return _Layout;
            }
        }

        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            // Skipped when there is no view yet or no container id has been set.
            if (_View != null && _Container != 0)
            {
                _View.FindViewById<View>(_Container).SetPadding(
                    ConvertDpToPixels(left),
                    ConvertDpToPixels(top),
                    ConvertDpToPixels(right),
                    ConvertDpToPixels(bottom)
                    );
            }
        }

        protected int ConvertDpToPixels(double dpValue)
        {
            return (int)(dpValue * _View.Resources.DisplayMetrics.Density);
        }
    }
}
