/*
 * Shows which of four columns (status, date, priority, group) a list is sorted by, with an
 * arrow-like image per column. Each column has a tri-state flag: true shows ReadyCircle, false
 * shows ReadyCircle1, and null clears the image by setting resource 0. Both Init paths start with
 * status descending and the other three cleared. The *ButtonClick methods keep one active column
 * by resetting all the others to null, while the SortingMode setters change a single column and
 * leave the rest unchanged. Every method reads child views from _View, so one of the Init
 * overloads must run first.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.OS;

using Briteria.DataBuffer;
using Briteria.BusinessLogic;
using Briteria.UIEntities;
using Briteria.DataLogic;
using Briteria.UserInterface;
using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.UserControls
{
    class UGen_ItemActivitySorting : UserControl
    {        
        bool? _IsStatusSortingDesc = null;
        bool? _IsDateSortingDesc = null;
        bool? _IsPrioritySortingDesc = null;
        bool? _IsGroupSortingDesc = null;
        /// <summary>
        /// Holds a color resource id, not an ARGB value, because it is always passed to
        /// SetBackgroundResource.
        /// </summary>
        int _BackgroundColor;

        public UGen_ItemActivitySorting(Context context) : base(context) { }

        protected override int ClientResourceId()
        {
            return Resource.Layout.UItemActivitySorting;
        }

        public override void Init(ViewGroup layout, bool attachToRoot)
        {
            base.Init(layout, attachToRoot);

            _containerResourceId = Resource.Id.UItemActivity_MainLayout;
            _BackgroundColor = Resource.Color.EKKBgDeepGreen;
            SetStatusSorting(true);
            SetDateSorting();
            SetPrioritySorting();
            SetGroupSorting();
        }

        /// <summary>
        /// Adopts an already inflated view instead of calling base.Init, then applies the same
        /// defaults as the other Init. The view must contain the same ids as the
        /// UItemActivitySorting layout.
        /// </summary>
        public void Init(View convertView)
        {
            _View = convertView;

            _containerResourceId = Resource.Id.UItemActivity_MainLayout;
            _BackgroundColor = Resource.Color.EKKBgDeepGreen;
            SetStatusSorting(true);
            SetDateSorting();
            SetPrioritySorting();
            SetGroupSorting();
        }

        /// <summary>
        /// Only false has an effect: the border layout takes the current background color, so the
        /// border blends in. True leaves whatever border color was set before.
        /// </summary>
        public void ShowBorder(bool showBorder)
        {
            if (!showBorder)
            {
                _View.FindViewById<LinearLayout>(Resource.Id.UItemActivity_BorderNormal).SetBackgroundResource(_BackgroundColor);
            }
        }

        public void SetBorderColor(int borderColor)
        {
            _View.FindViewById<LinearLayout>(Resource.Id.UItemActivity_BorderNormal).SetBackgroundResource(borderColor);
        }

        /// <summary>
        /// Both branches reset the image to ReadyCircle, so hiding and showing again shows the
        /// descending image whatever _IsStatusSortingDesc holds. Hiding status also changes the
        /// click handlers, which then skip resetting it.
        /// </summary>
        public void ShowStatus(bool showActivityStatus)
        {
            if (showActivityStatus)
            {
                _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Status).SetImageResource(Resource.Drawable.ReadyCircle);
                _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Status).Visibility = ViewStates.Visible;
            }
            else
            {
                _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Status).SetImageResource(Resource.Drawable.ReadyCircle);
                _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Status).Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// All four private setters store the flag first and then choose the image from it, so the
        /// field and the icon always match.
        /// </summary>
        private void SetStatusSorting(bool? isStatusSortingDesc)
        {
            _IsStatusSortingDesc = isStatusSortingDesc;
            if (_IsStatusSortingDesc == true)
            {
                _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Status).SetImageResource(Resource.Drawable.ReadyCircle);
            }
            else if (_IsStatusSortingDesc == false)
            {
                _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Status).SetImageResource(Resource.Drawable.ReadyCircle1);
            }
            else
            {
                _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Status).SetImageResource(0);
            }
        }

        private void SetDateSorting(bool? isDateSortingDesc = null)
        {
            _IsDateSortingDesc = isDateSortingDesc;
            if (_IsDateSortingDesc == true)
            {
                _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Update).SetImageResource(Resource.Drawable.ReadyCircle);
            }
            else if (_IsDateSortingDesc == false)
            {
                _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Update).SetImageResource(Resource.Drawable.ReadyCircle1);
            }
            else
            {
                _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Update).SetImageResource(0);
            }
        }

        private void SetPrioritySorting(bool? isPrioritySortingDesc = null)
        {
            _IsPrioritySortingDesc = isPrioritySortingDesc;
            if (_IsPrioritySortingDesc == true)
            {
                _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Urgent).SetImageResource(Resource.Drawable.ReadyCircle);
            }
            else if (_IsPrioritySortingDesc == false)
            {
                _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Urgent).SetImageResource(Resource.Drawable.ReadyCircle1);
            }
            else
            {
                _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Urgent).SetImageResource(0);
            }
        }

        private void SetGroupSorting(bool? isGroupSortingDesc = null)
        {
            _IsGroupSortingDesc = isGroupSortingDesc;
            if (_IsGroupSortingDesc == true)
            {
                _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Group).SetImageResource(Resource.Drawable.ReadyCircle);
            }
            else if (_IsGroupSortingDesc == false)
            {
                _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Group).SetImageResource(Resource.Drawable.ReadyCircle1);
            }
            else
            {
                _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Group).SetImageResource(0);
            }
        }

        /// <summary>
        /// Maps None to null, Down to true and any other mode to false. For example Down gives
        /// ReadyCircle on the date icon. The other columns are left as they are.
        /// </summary>
        public void SetExecutionDateSorting(SortingMode mode)
        {
            SetDateSorting(mode == SortingMode.None ? (bool?)null : mode == SortingMode.Down);
        }

        public void SetPrioritySorting(SortingMode mode)
        {
            SetPrioritySorting(mode == SortingMode.None ? (bool?)null : mode == SortingMode.Down);
        }

        public void SetCategorySorting(SortingMode mode)
        {
            SetGroupSorting(mode == SortingMode.None ? (bool?)null : mode == SortingMode.Down);
        }

        /// <summary>
        /// A status click always resets date, priority and group to null, so only status keeps an
        /// indicator.
        /// </summary>
        public void StatusSortingButtonClick(bool? IsStatusSortingDesc)
        {
            SetStatusSorting(IsStatusSortingDesc);
            SetDateSorting();
            SetPrioritySorting();
            SetGroupSorting();
        }

        public void DateSortingButtonClick(bool? IsDateSortingDesc)
        {
            // Status is cleared only while its icon is visible. When ShowStatus(false) has hidden
            // it, its flag and image are left unchanged.
            if (_View.FindViewById<ImageView>(Resource.Id.UItemActivity_Status).Visibility == ViewStates.Visible)
            {
                SetStatusSorting(null);
            }
            SetDateSorting(IsDateSortingDesc);
            SetPrioritySorting();
            SetGroupSorting();
        }

        public void PrioritySortingButtonClick(bool? IsPrioritySortingDesc)
        {
            if (_View.FindViewById<ImageView>(Resource.Id.UItemActivity_Status).Visibility == ViewStates.Visible)
            {
                SetStatusSorting(null);
            }
            SetDateSorting();
            SetPrioritySorting(IsPrioritySortingDesc);
            SetGroupSorting();
        }

        public void GroupSortingButtonClick(bool? IsGroupSortingDesc)
        {
            if (_View.FindViewById<ImageView>(Resource.Id.UItemActivity_Status).Visibility == ViewStates.Visible)
            {
                SetStatusSorting(null);
            }
            SetDateSorting();
            SetPrioritySorting();
            SetGroupSorting(IsGroupSortingDesc);
        }

        /// <summary>
        /// Stores the color for later ShowBorder(false) calls and paints the main layout, the four
        /// sort icons and the private layout with it, so the icon backgrounds match the row.
        /// </summary>
        public void SetBackgroundColor(int color)
        {
            _BackgroundColor = color;
            _View.FindViewById<LinearLayout>(Resource.Id.UItemActivity_MainLayout).SetBackgroundResource(_BackgroundColor);
            _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Status).SetBackgroundResource(_BackgroundColor);
            _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Update).SetBackgroundResource(_BackgroundColor);
            _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Urgent).SetBackgroundResource(_BackgroundColor);
            _View.FindViewById<LinearLayout>(Resource.Id.UItemActivity_Private).SetBackgroundResource(_BackgroundColor);
            _View.FindViewById<ImageView>(Resource.Id.UItemActivity_Group).SetBackgroundResource(_BackgroundColor);
        }
    }
}
