/*
 * Builds a titled text field on top of UserControl from the UI_GenericTextView layout, with
 * setters for title, hint, body text and a separator line. Init must run before any other member,
 * because it fetches the title, body and separator views that all later methods use. The body
 * shows italic while empty and switches to normal once it has text.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Briteria.UserInterface;

namespace Briteria.UserInterface.UserControls
{
    internal class UGen_EditText : UserControl
    {
        private TextView _Title;
        private TextView _Body;
        private View _Separator;

        public UGen_EditText(Context context) : base(context)
        {
        }

        /// <summary>
        /// Supplies UI_GenericTextView as the layout id for this control.
        /// </summary>
        protected override int ClientResourceId()
        {
            return Resource.Layout.UI_GenericTextView;
        }

        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);
            // Set after base.Init, naming UI_GenericContainer as this control's container view id.
            _containerResourceId = Resource.Id.UI_GenericContainer;

            _Title = View.FindViewById<TextView>(Resource.Id.UI_GenericTitle);
            _Body = View.FindViewById<TextView>(Resource.Id.UI_GenericBody);
            // Starts italic because a new body is empty and shows its hint; the handler below
            // keeps the style in step with each edit.
            _Body.SetTypeface(Typeface.SansSerif, TypefaceStyle.Italic);
            _Body.AfterTextChanged += (sender, args) =>
            {
                // Empty text means the hint is visible, so italic marks the hint apart from typed
                // text.
                if (_Body.Text.Length == 0)
                {
                    _Body.SetTypeface(Typeface.SansSerif, TypefaceStyle.Italic);
                }
                else
                {
                    _Body.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
                }
            };
            _Separator = View.FindViewById<View>(Resource.Id.UI_GenericSeparator);
        }

        /// <summary>
        /// Forwards to the body view, triggering its click listener as if the user had tapped it.
        /// </summary>
        public void PerformClick()
        {
            _Body.PerformClick();
        }

        /// <summary>
        /// textStyle is a style resource applied through SetTextAppearance with the stored context.
        /// </summary>
        public void SetTextStyleTitle(int row, int col, int textStyle)
        {
            _Title.SetTextAppearance(_context, textStyle);
        }

        public void SetTextStyleBody(int row, int col, int textStyle)
        {
            _Body.SetTextAppearance(_context, textStyle);
        }

        /// <summary>
        /// Bold on the body lasts only until its next text change, when the AfterTextChanged
        /// handler resets it to italic or normal.
        /// </summary>
        public void SetTextBold(bool isBold = true, bool isTitle = true)
        {
            if (isTitle)
            {
                if (isBold)
                {
                    _Title.SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
                }
                else
                {
                    _Title.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
                }
            }
            else
            {
                if (isBold)
                {
                    _Body.SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
                }
                else
                {
                    _Body.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
                }
            }
        }

        /// <summary>
        /// textHeight goes through ConvertDpToPixels before SetHeight, which takes pixels.
        /// </summary>
        public void SetBodyHeight(double textHeight)
        {
            _Body.SetHeight(ConvertDpToPixels(textHeight));
        }

        public void SetBodySingleLine(bool isSingleLine)
        {
            _Body.SetSingleLine(isSingleLine);
        }

        public void SetBodyLines(int numLines)
        {
            _Body.SetLines(numLines);
        }

        /// <summary>
        /// A null title hides the title. The body is hidden only when both hint and text are null,
        /// so an empty string keeps it visible.
        /// </summary>
        public void Set(string titleText, string bodyHint, string bodyText)
        {
            if (titleText != null)
            {
                _Title.Visibility = ViewStates.Visible;
                _Title.Text = titleText;
            }
            else
            {
                _Title.Visibility = ViewStates.Gone;
            }

            if (bodyHint != null || bodyText != null)
            {
                _Body.Visibility = ViewStates.Visible;
                _Body.Hint = bodyHint;
                _Body.Text = bodyText;
            }
            else
            {
                _Body.Visibility = ViewStates.Gone;
            }
        }

        public string GetTitle()
        {
            return _Title.Text;
        }

        public string GetHint()
        {
            return _Body.Hint;
        }

        public string GetBody()
        {
            return _Body.Text;
        }

        /// <summary>
        /// Both sizes zero hides the separator. Width zero gives a full-width line of the given
        /// height; height zero gives the given width with height ConvertDpToPixels(1); otherwise
        /// both apply. Margins of 4 left and right and 2 top and bottom, plus horizontal centring,
        /// are set each time.
        /// </summary>
        public void SetSeparatorSize(double height = 0, double width = 0)
        {
            if (height == 0 && width == 0)
            {
                _Separator.Visibility = ViewStates.Gone;
            }
            else
            {
                _Separator.Visibility = ViewStates.Visible;
                LinearLayout.LayoutParams lparams;
                if (width == 0)
                {
                    lparams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                        ConvertDpToPixels(height));
                }
                else if (height == 0)
                {
                    lparams = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(1));
                }
                else
                {
                    lparams = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(height));
                }

                lparams.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4),
                    ConvertDpToPixels(2));
                lparams.Gravity = GravityFlags.CenterHorizontal;
                _Separator.LayoutParameters = lparams;
            }
        }

        /// <summary>
        /// resourceColor is a resource id set as the background, not a packed colour value.
        /// </summary>
        public void SetSeparatorColor(int resourceColor)
        {
            _Separator.SetBackgroundResource(resourceColor);
        }
    }
}
