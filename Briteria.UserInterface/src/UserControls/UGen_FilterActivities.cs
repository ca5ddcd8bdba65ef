/*
 * Drives one filter row inflated from R.Layout.Control_GenFilter. Init binds the title, body, left
 * and right numbers, logo image, image strip and arrow views, and callers then fill content and
 * style through the setters. One of the two Init overloads must run first, because every other
 * method reads View or the cached child fields. SetBody, SetListImages and Set re-run
 * ShowMainInformation, which shows a wrapping layout only while the body, right number container
 * or image strip is visible. Background and button colors are kept in fields so ShowBorder can
 * reapply the stored background later.
 */
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Views;
using Android.Widget;

using Briteria.UserInterface.Pages;
using R = Briteria.UserInterface.Resource;
using System.Collections.Generic;

namespace Briteria.UserInterface.UserControls {
    internal class UGen_FilterActivities : UserControl {

        #region Definition

        ImageView _Image;
        TextView _Number_L;
        LinearLayout _Number_RContainer;
        TextView _Number_R;
        TextView _Title;
        TextView _Body;
        LinearLayout _ImagesLayout;
        List<ImageView> _Images;
        ImageView _Arrow;

        /// <summary>
        /// These hold color resource ids, not color values, because they are passed to
        /// SetBackgroundResource. Init loads the defaults and SetBackgroundColor overwrites them.
        /// </summary>
        int _BackgroundColor;
        int _ButtonColor;
        #endregion
        public UGen_FilterActivities(UActivity activity) : base(activity) {
        }

        public UGen_FilterActivities(Context context) : base(context) {
        }

        /// <summary>
        /// Supplies the layout resource id for the base class.
        /// </summary>
        protected override int ClientResourceId() {
            return R.Layout.Control_GenFilter;
        }

        /// <summary>
        /// Binds to an existing view instead of inflating one. It repeats the same lookups as the
        /// other Init overload, so both leave the fields in the same state.
        /// </summary>
        public void Init(View convertView) {
            View = convertView;
            _containerResourceId = 2131296405;
            _BackgroundColor = R.Color.Control_GenFilter_BackgroundColor;
            _ButtonColor = R.Color.Control_GenFilter_Information;
            _Title = View.FindViewById<TextView>(R.Id.Control_GenFilter_Text_Title);
            _Body = View.FindViewById<TextView>(R.Id.Control_GenFilter_Text_Body);

            _Number_L = View.FindViewById<TextView>(R.Id.Control_GenFilter_Text_Number_L);
            _Number_RContainer = View.FindViewById<LinearLayout>(R.Id.Control_GenFilter_Text_Number_R_Container);
            _Number_R = View.FindViewById<TextView>(R.Id.Control_GenFilter_Text_Number_R);
            _ImagesLayout = View.FindViewById<LinearLayout>(R.Id.Control_GenFilter_ImageContainer);
            _Arrow = View.FindViewById<ImageView>(R.Id.Contol_GenFilter_Button_Arrow);
            _Image = View.FindViewById<ImageView>(R.Id.Control_GenFilter_Image);
        }

        public override void Init(ViewGroup layout, bool attachToRoot = true) {
            // The base call has to come first because it sets View, which every FindViewById below
            // reads.
            base.Init(layout, attachToRoot);
            _containerResourceId = 2131296405;
            _BackgroundColor = R.Color.Control_GenFilter_BackgroundColor;
            _ButtonColor = R.Color.Control_GenFilter_Information;
            _Title = View.FindViewById<TextView>(R.Id.Control_GenFilter_Text_Title);
            _Body = View.FindViewById<TextView>(R.Id.Control_GenFilter_Text_Body);

            _Number_L = View.FindViewById<TextView>(R.Id.Control_GenFilter_Text_Number_L);
            _Number_RContainer = View.FindViewById<LinearLayout>(R.Id.Control_GenFilter_Text_Number_R_Container);
            _Number_R = View.FindViewById<TextView>(R.Id.Control_GenFilter_Text_Number_R);
            _ImagesLayout = View.FindViewById<LinearLayout>(R.Id.Control_GenFilter_ImageContainer);
            _Arrow = View.FindViewById<ImageView>(R.Id.Contol_GenFilter_Button_Arrow);
            _Image = View.FindViewById<ImageView>(R.Id.Control_GenFilter_Image);
        }

        public void Hide() {
            // Gone removes the whole control from layout, not just its drawing.
            View.Visibility = ViewStates.Gone;
        }

        public void ShowBorder(bool showBorder) {
            // Only false acts: it paints the fixed-id layout with the stored background color,
            // covering any border color SetBorder put there. True leaves the view unchanged.
            if(showBorder == false) {
                View.FindViewById<LinearLayout>(2131296409).SetBackgroundResource(_BackgroundColor);
            }
        }

        /// <summary>
        /// Colors the fixed-id layout and pads it by the same dp amount on all four sides, so the
        /// color shows as a frame around its children. The default is 0.5 dp, converted through
        /// ConvertDpToPixels.
        /// </summary>
        public void SetBorder(int borderColor, double borderSize = 0.5) {
            View.FindViewById<LinearLayout>(2131296409).SetBackgroundResource(borderColor);
            View.FindViewById<LinearLayout>(2131296409).SetPadding(ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize));
        }

        public void SetBorder(int borderColor, double left, double top, double right, double bottom) {
            View.FindViewById<LinearLayout>(2131296409).SetBackgroundResource(borderColor);
            View.FindViewById<LinearLayout>(2131296409).SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }

        /// <summary>
        /// Works like the four-sided SetBorder, but on the inner stretch layout, so a second frame
        /// can sit inside the outer one.
        /// </summary>
        public void SetBorderInner(int borderColor, double left, double top, double right, double bottom) {
            View.FindViewById<LinearLayout>(R.Id.Control_GenFilter_StrechLayout_Inner).SetBackgroundResource(borderColor);
            View.FindViewById<LinearLayout>(R.Id.Control_GenFilter_StrechLayout_Inner).SetPadding(ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }

        public void SetTextStyleTitle(int textStyle) {
            _Title.SetTextAppearance(_activity.ApplicationContext, textStyle);
        }

        public void SetTextStyleBody(int textStyle) {
            _Body.SetTextAppearance(_activity.ApplicationContext, textStyle);
        }

        public void SetTextStyleNumber_L(int textStyle) {
            _Number_L.SetTextAppearance(_activity.ApplicationContext, textStyle);
        }
        public void SetTextStyleNumber_R(int textStyle) {
            _Number_R.SetTextAppearance(_activity.ApplicationContext, textStyle);
        }

        /// <summary>
        /// Applies one style resource to all four text views. A later SetTextBold call can still
        /// override the typeface of the title or the body.
        /// </summary>
        public void SetTextStyle(int textStyle) {
            SetTextStyleTitle(textStyle);
            SetTextStyleBody(textStyle);
            SetTextStyleNumber_L(textStyle);
            SetTextStyleNumber_R(textStyle);
        }

        /// <summary>
        /// Only the body is recolored; the title and both numbers keep the color from their style.
        /// </summary>
        public void SetTextColor(Color setColor) {
            _Body.SetTextColor(setColor);
        }

        public void SetTextBold(bool isBold = true, bool isTitle = true) {
            // isTitle picks the target: true changes the title and false the body. Either way the
            // family is reset to sans serif.
            if(isTitle == true) 
            {
                if(isBold == true) {
                    _Title.SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
                } 
                else {
                    _Title.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
                }
            }
            else 
            {
                if (isBold == true) {
                    _Body.SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
                } 
                else {
                    _Body.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
                }
            }
        }

        public void SetLogoImage(int image) {
            _Image.SetImageResource(image);
            _Image.Visibility = Android.Views.ViewStates.Visible;
        }

        public void SetImageFromURI(string image) {
            // Uri here is Android.Net.Uri, so the string is parsed as an Android content or file
            // URI.
            _Image.SetImageURI(Uri.Parse(image));
            _Image.Visibility = Android.Views.ViewStates.Visible;
        }

        public void SetListImages(List<int> listImages) {
            // The strip is made visible before ShowMainInformation runs, so that check sees it and
            // shows the wrapping layout.
            _ImagesLayout.Visibility = Android.Views.ViewStates.Visible;
            ShowMainInformation();
            _Images = new List<ImageView>();
            // One 25x25 dp LayoutParams instance is shared by every added image, which is centered
            // vertically and aligned left.
            LinearLayout.LayoutParams linelayout = new LinearLayout.LayoutParams(ConvertDpToPixels(25), ConvertDpToPixels(25));
            linelayout.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;

            // Images are appended and views from an earlier call are not removed, so two calls
            // with two ids each leave four images.
            for(int k = 0; k < listImages.Count; k++) {
                ImageView image = new ImageView(_activity);
                image.SetImageResource(listImages[k]);
                _ImagesLayout.AddView(image, linelayout);
            }
        }

       public void SetImageArrow(int arrow = 0) {
            // Any positive value is taken as a drawable resource id. Zero, which is the default,
            // or a negative value hides the arrow and frees its space.
            if(arrow > 0) {
                _Arrow.Visibility = Android.Views.ViewStates.Visible;
                _Arrow.SetImageResource(arrow);
            } 
            else {
                _Arrow.Visibility = Android.Views.ViewStates.Gone;
            }
        }
       public void SetArrowColor(int color) {
            _Arrow.SetBackgroundResource(color);
        }

        public void SetNumber_R(int? number_R) {
            // Null hides the container with Invisible, so the row keeps its space; otherwise 7
            // becomes the text "7". ShowMainInformation is not re-run here.
            if(number_R == null) {
                _Number_RContainer.Visibility = Android.Views.ViewStates.Invisible;
            } 
            else {
                _Number_R.Text = number_R.ToString();
                _Number_RContainer.Visibility = Android.Views.ViewStates.Visible;
            }
        }

        /// <summary>
        /// Metodo para configurar la apariencia de un FilterActivity cuando esta activado
        ///  -Color: Naranja
        ///  -Logo : Tick
        /// </summary>
        public void FilterActivated() {
            // Sets a Color value directly, unlike SetBackgroundColor, which takes a resource id.
            View.FindViewById<LinearLayout>(R.Id.Control_GenFilter_Text_Number_R_Container).SetBackgroundColor(Color.Orange);
            SetLogoImage(R.Drawable.if_t_c_96_149249);
        }

        /// <summary>
        /// Metodo para configurar la apariencia de un FilterActivity cuando esta desactivado
        ///  -Color: Gris
        ///  -Logo : X
        /// </summary>
        public void FilterDeactivated() {
            View.FindViewById<LinearLayout>(R.Id.Control_GenFilter_Text_Number_R_Container).SetBackgroundColor(Color.Gray);
            SetLogoImage(R.Drawable.delete_1_br);
        }

        private void ShowMainInformation() {
            // Any one of the body, the right number container or the image strip being visible is
            // enough to show the fixed-id layout. When all three are hidden it collapses with
            // Gone.
            if(_Body.Visibility == ViewStates.Visible || _Number_RContainer.Visibility == ViewStates.Visible || _ImagesLayout.Visibility == ViewStates.Visible) {
                View.FindViewById<LinearLayout>(2131296415).Visibility = ViewStates.Visible;
            } 
            else {
                View.FindViewById<LinearLayout>(2131296415).Visibility = ViewStates.Gone;
            }
        }
        public string GetTitle() {
            return (_Title.Text);
        }

        public string GetHint() {
            // Returns the hint last passed to SetBody, which may be null.
            return (_Body.Hint);
        }

        public string GetBody() {
            return (_Body.Text);
        }

        public void SetTitle(string title) {
            // Null is ignored, leaving the previous text and visibility unchanged.
            if(title != null) {
                _Title.Visibility = ViewStates.Visible;
                _Title.Text = title;
            }
        }

        public void SetBody(string body, string hint = null) {
            // A null body changes nothing, not even the hint. With a body, the hint is always
            // replaced, so omitting it clears any earlier hint.
            if(body != null) {
                _Body.Visibility = ViewStates.Visible;
                _Body.Hint = hint;
                _Body.Text = body;
                ShowMainInformation();
            }
        }

        public void Set(string body, string titleOrNumber, bool isTitle) {
            SetBody(body);
            // When isTitle is false, the value goes to the left number view instead, and unlike
            // SetTitle a null is written through.
            if(isTitle == true) {
                SetTitle(titleOrNumber);
            }
            else {
                _Number_L.Visibility = ViewStates.Visible;
                _Number_L.Text = titleOrNumber;
            }
        }
        /// <summary>
        /// Sets the title and left number unconditionally, even to null. It re-checks the main
        /// information area even when the body was null and SetBody did nothing.
        /// </summary>
        public void Set(string body, string title, string number) {
            SetBody(body);
            _Title.Text = title;
            _Title.Visibility = ViewStates.Visible;
            _Number_L.Text = number;
            _Number_L.Visibility = ViewStates.Visible;
            ShowMainInformation();
        }

        public void SetBackgroundColor(int color, bool isButton = true) {
            // The color is stored before it is applied, so the field ShowBorder reads stays in
            // step with what is shown.
            if (isButton == true) {
                _ButtonColor = color;
                View.FindViewById<LinearLayout>(2131296407).SetBackgroundResource(_ButtonColor);
            }
            else {
                _BackgroundColor = color;
                View.FindViewById<LinearLayout>(2131296405).SetBackgroundResource(_BackgroundColor);
            }
        }

        public void SetSeparatorSize(double height = 0, double width = 0) {
            if(height == 0 && width == 0) {
                View.FindViewById<View>(R.Id.Control_GenFilter_Separator).Visibility = ViewStates.Gone;
            } else {
                View.FindViewById<View>(R.Id.Control_GenFilter_Separator).Visibility = ViewStates.Visible;
                LinearLayout.LayoutParams layoutparams;
                if(width == 0) {
                    layoutparams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ConvertDpToPixels(height));
                } else if(height == 0){
                    layoutparams = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(1));
                } else {
                    layoutparams = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(height));
                }
                // Every visible case gets 4 dp side margins and 2 dp top and bottom margins, and
                // is centered horizontally.
                layoutparams.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));
                layoutparams.Gravity = GravityFlags.CenterHorizontal;
                View.FindViewById<View>(R.Id.Control_GenFilter_Separator).LayoutParameters = layoutparams;
            }
        }

        /// <summary>
        /// resourceColor is a resource id passed to SetBackgroundResource, not a Color value.
        /// </summary>
        public void SetSeparatorColor(int resourceColor) {
            View.FindViewById<View>(R.Id.Control_GenFilter_Separator).SetBackgroundResource(resourceColor);
        }
    }
}
