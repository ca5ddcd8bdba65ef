/*
 * Builds a LinearLayout holding a title TextView in bold style and a body TextView in default
 * style, stacked top to bottom or placed side by side. The three views are exposed as settable
 * properties, so callers can fill, restyle or replace them after construction.
 */
using Android.Content;
using Android.Widget;
using Android.Util;
using Android.Views;

namespace Briteria.UserInterface.UserControls
{
    class MyCell
    {
        private TextView _title;
        private TextView _body;
        private LinearLayout _cell;
        public TextView Title
        {
            get => _title;
            set => _title = value;
        }

        public TextView Body
        {
            get => _body;
            set => _body = value;
        }

        public LinearLayout Cell
        {
            get => _cell;
            set => _cell = value;
        }


        public MyCell(Context context, bool isVertical)
        {
            Cell = new LinearLayout(context);

            LinearLayout.LayoutParams oCellParams;

            // Vertical: each child spans the full width and wraps its height. Horizontal: each
            // child wraps its width and fills the height.
            if (isVertical)
            {
                oCellParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                Cell.Orientation = Orientation.Vertical;
            }
            else
            {
                oCellParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent);

                Cell.Orientation = Orientation.Horizontal;
            }


            Title = new TextView(context);
            Body = new TextView(context);

            Title.SetTextAppearance(context, Resource.Style.LabelDefaultBold);
            Body.SetTextAppearance(context, Resource.Style.LabelDefault);

            // One params object serves both children, so they always share the same sizing rule.
            Cell.AddView(Title, oCellParams);

            Cell.AddView(Body, oCellParams);
        }

    }

}
