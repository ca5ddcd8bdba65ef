/*
 * Drives one inflated filter row layout made of a title, a body, a left number, a right number
 * badge, a logo image, a row of small icons, an arrow, a separator and nested border layouts. A
 * caller first runs one of the two Init overloads to bind the child views, then uses the setters
 * to fill, show and style parts of the row. SetBody, SetListImages and the three-string Set each
 * run ShowMainInformation afterwards. It shows or hides the main information container depending
 * on whether the body, the right number container or the icon row is visible. The color resource
 * ids kept in _BackgroundColor and _ButtonColor are shared between SetBackgroundColor and
 * ShowBorder.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Briteria.Resources.UserControls;

namespace Briteria.UserInterface.Resources.usercontrols
{
    class UGen_FilterActivities: UserControl
    {
        private ImageView _Image;
        private TextView _Number_L;
        private LinearLayout _Number_RContainer;
        private TextView _Number_R;
        private TextView _Title;
        private TextView _Body;
        private LinearLayout _ImagesLayout;
        private List<ImageView> _Images;
        private ImageView _Arrow;
        /// <summary>
        /// Holds a color resource id, not a color value, because it is passed to
        /// SetBackgroundResource.
        /// </summary>
        private int _BackgroundColor;
        private int _ButtonColor;

        public UGen_FilterActivities(UActivity activity) : base(activity)
        {
        }

        public UGen_FilterActivities(Context context) : base(context)
        {
        }

        override protected int ClientResourceId()
        {
            return Resource.Layout.activity_gen_clientfilteractivities;
        }

        /// <summary>
        /// Binds to a view the caller already holds instead of going through base.Init, so _View is
        /// assigned directly; its lookups must stay in step with the other Init overload.
        /// </summary>
        public void Init(View convertView)
        {
            _View = convertView;
            _Container = Resource.Id.gen_container;
            _BackgroundColor = Resource.Color.filters_bg_color_normal_state;
            _ButtonColor = Resource.Color.filters_color_normal_state;
            _Title = _View.FindViewById<TextView>(Resource.Id.gen_title);
            _Body = _View.FindViewById<TextView>(Resource.Id.gen_body);
            _Number_L = _View.FindViewById<TextView>(Resource.Id.gen_number_l);
            _Number_RContainer = _View.FindViewById<LinearLayout>(Resource.Id.gen_number_r_container);
            _Number_R = _View.FindViewById<TextView>(Resource.Id.gen_number_r);
            _ImagesLayout = _View.FindViewById<LinearLayout>(Resource.Id.gen_images_container);
            _Arrow = _View.FindViewById<ImageView>(Resource.Id.gen_arrow);
            _Image = _View.FindViewById<ImageView>(Resource.Id.gen_image);
        }

        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            // The lookups below read _View, so they must run after the base call returns.
            base.Init(layout, attachToRoot);

            _Container = Resource.Id.gen_container;
            _BackgroundColor = Resource.Color.filters_bg_color_normal_state;
            _ButtonColor = Resource.Color.filters_color_normal_state;
            _Title = _View.FindViewById<TextView>(Resource.Id.gen_title);
            _Body = _View.FindViewById<TextView>(Resource.Id.gen_body);
            _Number_L = _View.FindViewById<TextView>(Resource.Id.gen_number_l);
            _Number_RContainer = _View.FindViewById<LinearLayout>(Resource.Id.gen_number_r_container);
            _Number_R = _View.FindViewById<TextView>(Resource.Id.gen_number_r);
            _ImagesLayout = _View.FindViewById<LinearLayout>(Resource.Id.gen_images_container);
            _Arrow = _View.FindViewById<ImageView>(Resource.Id.gen_arrow);
            _Image = _View.FindViewById<ImageView>(Resource.Id.gen_image);
        }

        public void Hide()
        {
            _View.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Only the false case does anything: the outer border takes the current background
        /// resource and so blends into it, while true leaves whatever border is already set.
        /// </summary>
        public void ShowBorder(bool showBorder)
        {
            if (!showBorder)
            {
                _View.FindViewById<LinearLayout>(Resource.Id.gen_border_outer).SetBackgroundResource(_BackgroundColor);
            }
        }

        /// <summary>
        /// The border is drawn as the outer layout's background showing through its padding, so
        /// borderSize is the visible width in dp on all four sides, 0.5 dp by default.
        /// </summary>
        public void SetBorder(int borderColor, double borderSize = 0.5)
        {
            _View.FindViewById<LinearLayout>(Resource.Id.gen_border_outer).SetBackgroundResource(borderColor);
            _View.FindViewById<LinearLayout>(Resource.Id.gen_border_outer)
                .SetPadding(ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize));
        }

        public void SetBorder(int borderColor, double left, double top, double right, double bottom)
        {
            _View.FindViewById<LinearLayout>(Resource.Id.gen_border_outer).SetBackgroundResource(borderColor);
            _View.FindViewById<LinearLayout>(Resource.Id.gen_border_outer)
                .SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }

        /// <summary>
        /// Same padding technique as SetBorder, applied to the inner border layout so a second
        /// frame can sit inside the outer one.
        /// </summary>
        public void SetBorderInner(int borderColor, double left, double top, double right, double bottom)
        {
            _View.FindViewById<LinearLayout>(Resource.Id.gen_border_inner).SetBackgroundResource(borderColor);
            _View.FindViewById<LinearLayout>(Resource.Id.gen_border_inner)
                .SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }

        /// <summary>
        /// Styles are applied through the application context of _Activity; the three siblings
        /// below work the same way on their own text view.
        /// </summary>
        public void SetTextStyleTitle(int textStyle)
        {
            _Title.SetTextAppearance(_Activity.ApplicationContext, textStyle);
        }

        public void SetTextStyleBody(int textStyle)
        {
            _Body.SetTextAppearance(_Activity.ApplicationContext, textStyle);
        }

        public void SetTextStyleNumber_L(int textStyle)
        {
            _Number_L.SetTextAppearance(_Activity.ApplicationContext, textStyle);
        }

        public void SetTextStyleNumber_R(int textStyle)
        {
            _Number_R.SetTextAppearance(_Activity.ApplicationContext, textStyle);

        }

        /// <summary>
        /// Applies one appearance to all four text views, in title, body, left number, right number
        /// order.
        /// </summary>
        public void SetTextStyle(int textStyle)
        {
            SetTextStyleTitle(textStyle);
            SetTextStyleBody(textStyle);
            SetTextStyleNumber_L(textStyle);
            SetTextStyleNumber_R(textStyle);
        }

        /// <summary>
        /// Only the body text changes color; title and numbers keep their current colors.
        /// </summary>
        public void SetTextColor(Color setColor)
        {
            _Body.SetTextColor(setColor);
        }

        /// <summary>
        /// isTitle chooses the target view and isBold the weight; the family is always set to sans
        /// serif, which replaces any typeface an earlier SetTextStyle call gave.
        /// </summary>
        public void SetTextBold(bool isBold = true, bool isTitle = true)
        {
            if(isTitle)
            {
                if(isBold)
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

        public void SetLogoImage(int image)
        {
            _Image.SetImageResource(image);
            _Image.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// The string is parsed into an Android Uri before loading; the image is made visible the
        /// same way SetLogoImage does.
        /// </summary>
        public void SetImageFromURI(string image)
        {
            _Image.SetImageURI(Android.Net.Uri.Parse(image));
            _Image.Visibility = ViewStates.Visible;
        }

        public void SetListImages(List<int> listImages)
        {
            // The icon row is made visible before ShowMainInformation runs so that its visibility
            // check already counts the row; an empty list still shows the row, just with no icons.
            _ImagesLayout.Visibility = ViewStates.Visible;
            ShowMainInformation();

            _Images = new List<ImageView>();
            // One 25 x 25 dp parameter object is shared by every icon added in the loop, left
            // aligned and vertically centred.
            Android.Widget.LinearLayout.LayoutParams _Params 
                = new Android.Widget.LinearLayout.LayoutParams(ConvertDpToPixels(25), ConvertDpToPixels(25));
            _Params.Gravity = Android.Views.GravityFlags.Left | Android.Views.GravityFlags.CenterVertical;

            // Icons are appended after any views already in the row, so each later call adds its
            // icons to the earlier ones.
            for (int i = 0; i < listImages.Count; i++)
            {
                ImageView img = new ImageView(_Activity);
                img.SetImageResource(listImages[i]);
                _ImagesLayout.AddView(img, _Params);
            }
        }

        /// <summary>
        /// A positive value is treated as a drawable resource id and shown; the default 0 or any
        /// negative value removes the arrow from the layout.
        /// </summary>
        public void SetImageArrow(int arrow = 0)
        {
            if (arrow > 0)
            {
                _Arrow.Visibility = ViewStates.Visible;
                _Arrow.SetImageResource(arrow);
            }
            else
            {
                _Arrow.Visibility = ViewStates.Gone;
            }
        }

        public void SetArrowColor(int color)
        {
            _Arrow.SetBackgroundResource(color);
        }

        /// <summary>
        /// A null number makes the badge Invisible rather than Gone, so it keeps its space.
        /// ShowMainInformation is not rerun here, so the main container only reflects this change
        /// on a later SetBody, SetListImages or three-string Set.
        /// </summary>
        public void SetNumber_R(int? number_R)
        {
            if(number_R == null)
            {
                _Number_RContainer.Visibility = ViewStates.Invisible;
            }
            else
            {
                _Number_R.Text = number_R.ToString();
                _Number_RContainer.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Colors the right number badge orange and swaps in the activated logo; SetLogoImage also
        /// makes the logo visible.
        /// </summary>
        public void FilterActivated()
        {
            _View.FindViewById<LinearLayout>(Resource.Id.gen_number_r_container).SetBackgroundColor(Color.Orange);
            SetLogoImage(Resource.Drawable.filter_activated);
        }

        public void FilterDeactivated()
        {
            _View.FindViewById<LinearLayout>(Resource.Id.gen_number_r_container).SetBackgroundColor(Color.Gray);
            SetLogoImage(Resource.Drawable.filter_not_activated);
        }

        /// <summary>
        /// Visible if any of body, right number container or icon row is visible, Gone otherwise;
        /// the title and the left number do not count. After SetBody("x"), for example, the body is
        /// visible and so the container shows.
        /// </summary>
        private void ShowMainInformation()
        {
            if (_Body.Visibility == ViewStates.Visible 
                || _Number_RContainer.Visibility == ViewStates.Visible
                || _ImagesLayout.Visibility == ViewStates.Visible)
            {
                _View.FindViewById<LinearLayout>(Resource.Id.gen_mainInformation_container).Visibility = ViewStates.Visible;
            }
            else
            {
                _View.FindViewById<LinearLayout>(Resource.Id.gen_mainInformation_container).Visibility = ViewStates.Gone;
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
        /// A null title is ignored and leaves the current text and visibility unchanged.
        /// </summary>
        public void SetTitle(string title)
        {
            if(title != null)
            {
                _Title.Visibility = ViewStates.Visible;
                _Title.Text = title;
            }
        }

        /// <summary>
        /// A null body skips everything, including the hint; a non-null body with no hint clears
        /// any earlier hint.
        /// </summary>
        public void SetBody(string body, string hint = null)
        {
            if (body != null)
            {
                _Body.Visibility = ViewStates.Visible;
                _Body.Hint = hint;
                _Body.Text = body;
                ShowMainInformation();
            }
        }

        /// <summary>
        /// With isTitle false the string goes to the left number and is shown there, while the
        /// title is left untouched.
        /// </summary>
        public void Set(string body, string titleOrNumber, bool isTitle)
        {
            SetBody(body);
            if(isTitle)
            {
                SetTitle(titleOrNumber);
            }
            else
            {
                _Number_L.Visibility = ViewStates.Visible;
                _Number_L.Text = titleOrNumber;
            }
        }

        /// <summary>
        /// Unlike SetTitle, title and number are shown even when null.
        /// </summary>
        public void Set(string body, string title, string number)
        {
            SetBody(body);
            _Title.Text = title;
            _Title.Visibility = ViewStates.Visible;
            _Number_L.Text = number;
            _Number_L.Visibility = ViewStates.Visible;
            ShowMainInformation();
        }

        /// <summary>
        /// isButton chooses between the button layout and the outer container. The id is stored so
        /// that a later ShowBorder(false) uses the new background.
        /// </summary>
        public void SetBackgroundColor(int color, bool isButton = true)
        {
            if(isButton)
            {
                _ButtonColor = color;
                _View.FindViewById<LinearLayout>(Resource.Id.gen_button).SetBackgroundResource(_ButtonColor);
            }
            else
            {
                _BackgroundColor = color;
                _View.FindViewById<LinearLayout>(Resource.Id.gen_container).SetBackgroundResource(_BackgroundColor);
            }
        }

        /// <summary>
        /// Both sizes zero hides the separator. Width zero gives a full-width line height dp tall,
        /// and height zero gives a line width dp wide and 1 dp tall. For example, height 1 with
        /// width 0 gives a MatchParent by 1 dp line.
        /// </summary>
        public void SetSeparatorSize(double height = 0, double width = 0)
        {
            if(height == 0 && width == 0)
            {
                _View.FindViewById<View>(Resource.Id.gen_separator).Visibility = ViewStates.Gone;
                return;
            }
            else
            {
                _View.FindViewById<View>(Resource.Id.gen_separator).Visibility = ViewStates.Visible;
            }

            Android.Widget.LinearLayout.LayoutParams _Params    
                = null;
            if(width == 0)
            {
                _Params = new Android.Widget.LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ConvertDpToPixels(height));
            }
            else if (height == 0)
            {
                _Params = new Android.Widget.LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(1));
            }else
            {
                _Params = new Android.Widget.LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(height));
            }                
            // Margins are 4 dp left and right and 2 dp top and bottom, whatever the size case.
            _Params.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));
            _Params.Gravity = Android.Views.GravityFlags.CenterHorizontal;

            _View.FindViewById<View>(Resource.Id.gen_separator).LayoutParameters = _Params;
        }

        public void SetSeparatorColor(int resourceColor)
        {
            _View.FindViewById<View>(Resource.Id.gen_separator).SetBackgroundResource(resourceColor);
        }
    }
}
