// Stand-in for the Android.Widget layouts (Mono.Android): LinearLayout, RelativeLayout, FrameLayout, ScrollView,
// TableLayout/TableRow and their LayoutParams, as plain view groups (no measuring); a RadioGroup keeps one of its
// radio buttons checked.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public enum LayoutRules
    {
        AlignLeft = 5,
        AlignParentTop = 10,
        AlignParentRight = 11,
        CenterInParent = 13,
        CenterHorizontal = 14
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Orientation only stores the value, since nothing is measured; it starts Horizontal in
        /// every subclass, whereas Android's RadioGroup starts Vertical.
        /// </summary>
        public virtual Orientation Orientation { get; set; }
        /// <summary>
        /// Gravity is dropped here; Android's LinearLayout keeps it and uses it to place its
        /// children.
        /// </summary>
        public virtual void SetGravity(GravityFlags gravity) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public LayoutParams(ViewGroup.LayoutParams p) : base(p)
            {
            }

            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            /// <summary>
            /// Rules are not recorded, unlike Android, where AddRule stores them for RelativeLayout
            /// to position the child.
            /// </summary>
            public virtual void AddRule(LayoutRules verb) { }
            public virtual void AddRule(LayoutRules verb, int subject) { }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context)
        {
        }

        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context)
        {
        }

        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h)
            {
            }
        }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context)
        {
        }

        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h)
            {
            }

            public LayoutParams(int w, int h, float initWeight) : base(w, h, initWeight)
            {
            }
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
        }

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Checking one of its radio buttons unchecks the others.</summary>
        public override void AddView(View child, int index)
        {
            // Unlike Android, adding a button that is already checked leaves any earlier checked
            // button in the group as it is; only later checks uncheck the others.
            base.AddView(child, index);
            if (child is RadioButton radio)
                radio.CheckedChange += (s, e) =>
                {
                    foreach (var other in Children)
                        if (e.IsChecked && other != radio && other is RadioButton r)
                            r.Checked = false;
                };
        }
    }

    public sealed class Space : View
    {
        public Space(Context context) : base(context)
        {
        }

        public Space(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
