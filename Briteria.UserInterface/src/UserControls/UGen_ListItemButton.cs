/*
 * Drives one list row built from the Gen_ListItemButton layout. It keeps references to the row's
 * child views (title, body, left and right numbers, logo, two arrows, image strip, note and photo
 * icons, three check boxes) and offers setters that fill, show, hide, colour and pad them. One of
 * the two Init overloads must run first, because the other methods rely on the view fields it
 * assigns. The check box fields are filled later by the ShowCheckBox methods instead. Several
 * setters end by calling ShowMainInformation, which shows or collapses the row that holds body,
 * right number and images. Colours are passed around as resource ids for SetBackgroundResource,
 * and _BackgroundColor is shared by SetBackgroundColor and ShowBorder.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.UserControls
{
    class UGen_ListItemButton : UserControl
    {
        private ImageView _Image;
        private ImageView _editnotes;
        private ImageView _takephoto;
        private TextView _Number_L;
        private LinearLayout _Number_RContainer;
        private TextView _Number_R;
        private TextView _Title;
        private TextView _Body;
        private LinearLayout _ImagesLayout;
        private List<ImageView> _Images;
        /// <summary>
        /// The three check box fields stay null until the matching ShowCheckBox method looks them
        /// up; neither Init assigns them.
        /// </summary>
        private CheckBox _CheckBox_L;
        private CheckBox _CheckBox_RL;
        private CheckBox _CheckBox_RR;

        /// <summary>
        /// False by default, but that default is never pushed to the check boxes, since only the
        /// setter below writes Clickable.
        /// </summary>
        private bool checkBoxEnable = false;
        public bool CheckBoxEnable
        {
            get { return checkBoxEnable; }
            // The setter reaches only check boxes already looked up by a ShowCheckBox call; boxes
            // looked up afterwards keep the clickability they have in the layout, so set this
            // after showing them.
            set
            {
                checkBoxEnable = value;
                if (_CheckBox_L != null)
                    _CheckBox_L.Clickable = checkBoxEnable;
                if (_CheckBox_RL != null)
                    _CheckBox_RL.Clickable = checkBoxEnable;
                if (_CheckBox_RR != null)
                    _CheckBox_RR.Clickable = checkBoxEnable;
            }
        }

        /// <summary>
        /// When true, the click handlers added by ShowCheckBox_RL and ShowCheckBox_RR clear the
        /// other right-hand box, so a user click leaves at most one of the pair checked. It is read
        /// at click time, so a change takes effect on the next click.
        /// </summary>
        public bool MutualExclusionChecked { get; set; }

        private LinearLayout _Gen_ListItemButton_LayoutMargin;
        /// <summary>
        /// Used only by SetBody, to read the default display's metrics.
        /// </summary>
        private IWindowManager _windowManager;

        /// <summary>
        /// _Arrow receives custom arrow drawables and _Arrow2 the six built-in arrow drawables;
        /// SetImageArrow decides which one gets an id.
        /// </summary>
        private ImageView _Arrow;
        private ImageView _Arrow2;


        /// <summary>
        /// Both hold colour resource ids, not colour values, and are handed to
        /// SetBackgroundResource.
        /// </summary>
        private int _BackgroundColor;
        private int _ButtonColor;

        public UGen_ListItemButton(UActivity activity)
            : base(activity)
        {

        }

        public UGen_ListItemButton(Context context)
            : base(context)
        {
        }

        protected override int ClientResourceId()
        {
            return Resource.Layout.Gen_ListItemButton;
        }

        /// <summary>
        /// Binds to a view that is already inflated instead of inflating one: it assigns View
        /// directly and skips base.Init, then looks up the same child views as the other overload.
        /// Keep both lookup lists in step, since any field missed here stays null for rows bound
        /// this way.
        /// </summary>
        public void Init(View convertView)
        {
            View = convertView;
            _containerResourceId = Resource.Id.Gen_ListItemButton_ClickableSpace;

            _BackgroundColor = Resource.Color.BackgroundColor;
            _ButtonColor = Resource.Color.ButtonColor;

            _Title = View.FindViewById<TextView>(Resource.Id.Gen_ListItemButton_Title);
            _Body = View.FindViewById<TextView>(Resource.Id.Gen_ListItemButton_Body);
            _Number_L = View.FindViewById<TextView>(Resource.Id.Gen_ListItemButton_TitleNumberL);
            _Number_RContainer = View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_TitleNumberRContainer);
            _Number_R = View.FindViewById<TextView>(Resource.Id.Gen_ListItemButton_TitleNumberR);
            _ImagesLayout = View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_LayoutImages);
            _Arrow = View.FindViewById<ImageView>(Resource.Id.Gen_ListItemButton_Arrow);

            _editnotes = View.FindViewById<ImageView>(Resource.Id.editnotes);
            _takephoto = View.FindViewById<ImageView>(Resource.Id.takephoto);

            _Arrow2 = View.FindViewById<ImageView>(Resource.Id.Gen_ListItemButton_Arrow2);
            // The system service object is cast to IWindowManager; SetBody reads the default
            // display through it.
            _windowManager = _context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            _Image = View.FindViewById<ImageView>(Resource.Id.Gen_ListItemButton_Image);
            _Gen_ListItemButton_LayoutMargin = View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_LayoutMargin);
        }

        /// <summary>
        /// Inflates through the base class first, which supplies View, and then performs the same
        /// lookups as Init(View).
        /// </summary>
        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);
            _containerResourceId = Resource.Id.Gen_ListItemButton_ClickableSpace;

            _BackgroundColor = Resource.Color.BackgroundColor;
            _ButtonColor = Resource.Color.ButtonColor;

            _Title = View.FindViewById<TextView>(Resource.Id.Gen_ListItemButton_Title);
            _Body = View.FindViewById<TextView>(Resource.Id.Gen_ListItemButton_Body);
            _Number_L = View.FindViewById<TextView>(Resource.Id.Gen_ListItemButton_TitleNumberL);
            _Number_RContainer = View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_TitleNumberRContainer);
            _Number_R = View.FindViewById<TextView>(Resource.Id.Gen_ListItemButton_TitleNumberR);
            _ImagesLayout = View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_LayoutImages);
            _Arrow = View.FindViewById<ImageView>(Resource.Id.Gen_ListItemButton_Arrow);
            _Arrow2 = View.FindViewById<ImageView>(Resource.Id.Gen_ListItemButton_Arrow2);
            _Image = View.FindViewById<ImageView>(Resource.Id.Gen_ListItemButton_Image);
            _Gen_ListItemButton_LayoutMargin = View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_LayoutMargin);
            _windowManager = _context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            _editnotes = View.FindViewById<ImageView>(Resource.Id.editnotes);
            _takephoto = View.FindViewById<ImageView>(Resource.Id.takephoto);

        }

        /// <summary>
        /// Gone removes the row from layout so it takes no space; nothing in this class makes it
        /// visible again.
        /// </summary>
        public void Hide()
        {
            View.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Only false has an effect: the outer layout gets the stored _BackgroundColor resource,
        /// which is BackgroundColor unless SetBackgroundColor(color, false) has replaced it.
        /// Passing true leaves the current background as it is.
        /// </summary>
        public void ShowBorder(bool showBorder)
        {
            if (!showBorder)
            {
                View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_Layout).SetBackgroundResource(_BackgroundColor);
            }
        }

        /// <summary>
        /// Changes only the padding of the outer layout, one value per side passed through
        /// ConvertDpToPixels. The background is left as an earlier SetBorder or ShowBorder call set
        /// it.
        /// </summary>
        public void SetBorder(double left = 0, double top = 0, double right = 0, double bottom = 0)
        {
            View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_Layout).SetPadding(
                      ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }

        /// <summary>
        /// Paints the outer layout with the colour resource and pads it by the same amount on all
        /// four sides, 0.5 by default, so the content sits inside a band of that colour.
        /// </summary>
        public void SetBorder(int borderColor, double borderSize = 0.5)
        {
            View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_Layout).SetBackgroundResource(borderColor);
            View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_Layout).SetPadding(
                      ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize), ConvertDpToPixels(borderSize));
        }

        /// <summary>
        /// Same as the uniform overload but with a separate value per side; for example left, top
        /// and right 0 with bottom 1 leaves padding, and so the coloured band, only along the
        /// bottom.
        /// </summary>
        public void SetBorder(int borderColor, double left, double top, double right, double bottom)
        {
            View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_Layout).SetBackgroundResource(borderColor);
            View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_Layout).SetPadding(
                      ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }

        /// <summary>
        /// Applies the same colour-and-padding scheme to the inner layout instead of the outer one,
        /// so an inner and an outer border can be combined.
        /// </summary>
        public void SetBorderInner(int borderColor, double left, double top, double right, double bottom)
        {
            View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_InnerLayout).SetBackgroundResource(borderColor);
            View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_InnerLayout).SetPadding(
                      ConvertDpToPixels(left), ConvertDpToPixels(top), ConvertDpToPixels(right), ConvertDpToPixels(bottom));
        }

        /// <summary>
        /// The text style setters resolve the style resource through the application context of
        /// _activity, so they need an instance that has _activity set.
        /// </summary>
        public void SetTextStyleTitle(int textStyle)
        {
            _Title.SetTextAppearance(_activity.ApplicationContext, textStyle);
        }

        public void SetTextStyleBody(int textStyle)
        {
            _Body.SetTextAppearance(_activity.ApplicationContext, textStyle);
        }

        public void SetTextStyleNumber_L(int textStyle)
        {
            _Number_L.SetTextAppearance(_activity.ApplicationContext, textStyle);
        }

        public void SetTextStyleNumber_R(int textStyle)
        {
            _Number_R.SetTextAppearance(_activity.ApplicationContext, textStyle);
        }

        /// <summary>
        /// Applies one style resource to the title, the body and both numbers in turn.
        /// </summary>
        public void SetTextStyle(int textStyle)
        {
            SetTextStyleTitle(textStyle);
            SetTextStyleBody(textStyle);
            SetTextStyleNumber_L(textStyle);
            SetTextStyleNumber_R(textStyle);
        }

        /// <summary>
        /// Changes only the body text colour; the title and the numbers keep theirs.
        /// </summary>
        public void SetTextColor(Android.Graphics.Color setColor)
        {
            _Body.SetTextColor(setColor);
        }

        /// <summary>
        /// isTitle picks the target: true changes the title and false the body. Either way the
        /// typeface becomes sans-serif, so SetTextBold(false, false), for example, makes the body
        /// sans-serif normal.
        /// </summary>
        public void SetTextBold(bool isBold = true, bool isTitle = true)
        {
            if (isTitle)
            {
                if (isBold)
                    _Title.SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
                else _Title.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
            }
            else
            {
                if (isBold)
                    _Body.SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
                else _Body.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
            }
        }

        /// <summary>
        /// Sets the logo view from a drawable resource id and shows it; nothing here hides it
        /// again.
        /// </summary>
        public void SetLogoImage(int image)
        {
            _Image.SetImageResource(image);
            _Image.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Parses the string as a URI, loads it into the same logo view, and shows it.
        /// </summary>
        public void SetImageFromURI(string image)
        {
            _Image.SetImageURI(Android.Net.Uri.Parse(image));
            _Image.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Shows the image strip and refreshes the row visibility before adding views, so the row
        /// appears even for an empty list. Images are appended to whatever the strip already holds,
        /// because the strip is not cleared between calls.
        /// </summary>
        public void SetListImages(List<int> listImages)
        {
            _ImagesLayout.Visibility = ViewStates.Visible;
            ShowMainInformation();

            _Images = new List<ImageView>();

            // Every added image shares this one layout parameter object: 25 by 25 through
            // ConvertDpToPixels, vertically centred at the left.
            LinearLayout.LayoutParams params2 = new LinearLayout.LayoutParams(
                           ConvertDpToPixels(25), ConvertDpToPixels(25));
            params2.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;

            for (int i = 0; i < listImages.Count; i++)
            {
                ImageView Image = new ImageView(_activity);
                Image.SetImageResource(listImages[i]);
                _ImagesLayout.AddView(Image, params2);

            }
        }

        /// <summary>
        /// This is the only place _CheckBox_L is assigned, so SetCheckBox_L and GetCheckBox_L need
        /// this method to have run first.
        /// </summary>
        public void ShowCheckBox_L(bool showCheckBox = true)
        {
            _CheckBox_L = View.FindViewById<CheckBox>(Resource.Id.Gen_ListItemButton_CheckBox_L);
            if (showCheckBox)
                _CheckBox_L.Visibility = ViewStates.Visible;
            else _CheckBox_L.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Looks up the right-left box, shows or hides it, refreshes the row visibility and
        /// attaches a click handler; the handler is attached again on each call.
        /// </summary>
        public void ShowCheckBox_RL(bool showCheckBox = true)
        {
            _CheckBox_RL = View.FindViewById<CheckBox>(Resource.Id.Gen_ListItemButton_CheckBox_RL);
            if (showCheckBox)
                _CheckBox_RL.Visibility = ViewStates.Visible;
            else _CheckBox_RL.Visibility = ViewStates.Gone;
            ShowMainInformation();
            // On a user click with MutualExclusionChecked set, the other right-hand box is cleared
            // if it is checked. _CheckBox_RR is read when the click happens, so ShowCheckBox_RR
            // must have run by then.
            _CheckBox_RL.Click += delegate (object s, EventArgs arg)
            {
                if (MutualExclusionChecked && _CheckBox_RR.Checked)
                    _CheckBox_RR.Checked = false;
            };
        }

        /// <summary>
        /// Works like SetBody but fixes the body width at 650, a plain pixel value that does not go
        /// through ConvertDpToPixels. A null body changes nothing.
        /// </summary>
        public void SetBodyCustom(string body, string hint = null)
        {
            if (body != null)
            {
                _Body.Visibility = ViewStates.Visible;
                _Body.Hint = hint;
                _Body.Text = body;
                _Body.SetWidth(650);
                ShowMainInformation();
            }
        }

        /// <summary>
        /// Mirrors ShowCheckBox_RL for the right-right box; its handler clears _CheckBox_RL, which
        /// ShowCheckBox_RL must have assigned by click time.
        /// </summary>
        public void ShowCheckBox_RR(bool showCheckBox = true)
        {
            _CheckBox_RR = View.FindViewById<CheckBox>(Resource.Id.Gen_ListItemButton_CheckBox_RR);
            if (showCheckBox)
                _CheckBox_RR.Visibility = ViewStates.Visible;
            else _CheckBox_RR.Visibility = ViewStates.Gone;
            ShowMainInformation();
            _CheckBox_RR.Click += delegate (object s, EventArgs arg)
            {
                if (MutualExclusionChecked && _CheckBox_RL.Checked)
                    _CheckBox_RL.Checked = false;
            };
        }

        /// <summary>
        /// Both right-hand fields are assigned only in their ShowCheckBox methods, so both must
        /// have run before this. Unlike CheckBoxEnable, the left box is not touched.
        /// </summary>
        public void SetCheckBox_RClickable(bool isClickable = true)
        {
            _CheckBox_RL.Clickable = isClickable;
            _CheckBox_RR.Clickable = isClickable;
       
        }

        /// <summary>
        /// Setting Checked from code does not raise Click, so the mutual exclusion handlers do not
        /// run for these setters.
        /// </summary>
        public void SetCheckBox_L(bool check = true)
        {
            _CheckBox_L.Checked = check;
        }

        public bool GetCheckBox_L()
        {
            return _CheckBox_L.Checked;
        }

        public void SetCheckBox_RL(bool check = true)
        {
            _CheckBox_RL.Checked = check;
        }

        public bool GetCheckBox_RL()
        {
            return _CheckBox_RL.Checked;
        }

        public void SetCheckBox_RR(bool check = true)
        {
            _CheckBox_RR.Checked = check;
        }

        public bool GetCheckBox_RR()
        {
            return _CheckBox_RR.Checked;
        }

        /// <summary>
        /// Swaps the photo icon for the drawable used when a picture exists; nothing here switches
        /// it back.
        /// </summary>
        public void SetPicPresent()
        {
            _takephoto.SetImageResource(Resource.Drawable.photo);
        }

        /// <summary>
        /// Swaps the notes icon in the same way, with no way back in this class.
        /// </summary>
        public void SetNotePresent()
        {
            _editnotes.SetImageResource(Resource.Drawable.editwithnote);
        }

        /// <summary>
        /// Routes the drawable id. The six built-in arrow drawables go to _Arrow2 without changing
        /// its visibility, and any other positive id goes to _Arrow and makes it visible. Zero, the
        /// default, or a negative id hides _Arrow, so SetImageArrow() hides the custom arrow.
        /// </summary>
        public void SetImageArrow(int arrow = 0)
        {

            if (arrow == Resource.Drawable.Arrow
                || arrow == Resource.Drawable.ArrowWhite
                || arrow == Resource.Drawable.ArrowUp
                || arrow == Resource.Drawable.ArrowDown
                || arrow == Resource.Drawable.ArrowUpPressed
                || arrow == Resource.Drawable.ArrowDownPressed)
            {
                if (arrow > 0)
                {
                    _Arrow2.SetImageResource(arrow);
                }
                else _Arrow2.Visibility = ViewStates.Gone;
            }
            else
            {
                if (arrow > 0)
                {
                    _Arrow.Visibility = ViewStates.Visible;
                    _Arrow.SetImageResource(arrow);
                }
                else _Arrow.Visibility = ViewStates.Gone;
            }


        }

        /// <summary>
        /// Sets the colour resource as the background of both arrow views, behind their images.
        /// </summary>
        public void SetArrowColor(int color)
        {
            _Arrow.SetBackgroundResource(color);
            _Arrow2.SetBackgroundResource(color);
        }

        /// <summary>
        /// Caps both arrows with the same width and height, given in pixels rather than passed
        /// through ConvertDpToPixels.
        /// </summary>
        public void SetArrowMesure(int width, int height)
        {
            _Arrow.SetMaxWidth(width);
            _Arrow.SetMaxHeight(height);

            _Arrow2.SetMaxWidth(width);
            _Arrow2.SetMaxHeight(height);
        }

        /// <summary>
        /// Null makes the right number Invisible, so its space is kept; a value is shown as its
        /// decimal text, for example 7 gives "7". ShowMainInformation is not called here, so the
        /// enclosing row's visibility changes only on the next setter that calls it.
        /// </summary>
        public void SetNumber_R(int? number_R)
        {
            if (!number_R.HasValue)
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
        /// Shows the body, right-number and images row when at least one of the three is Visible,
        /// and sets it to Gone otherwise; Invisible counts as not visible. For example, after
        /// SetNumber_R(null) with no body or images, the next refresh hides the row.
        /// </summary>
        private void ShowMainInformation()
        {
            if (_Body.Visibility == ViewStates.Visible ||
                _Number_RContainer.Visibility == ViewStates.Visible ||
                _ImagesLayout.Visibility == ViewStates.Visible)
                View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_Layout_BodyNumberR).Visibility = ViewStates.Visible;
            else
                View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_Layout_BodyNumberR).Visibility = ViewStates.Gone;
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
        /// A null title is ignored, but an empty string still makes the title visible.
        /// </summary>
        public void SetTitle(string title)
        {
            if (title != null)
            {
                _Title.Visibility = ViewStates.Visible;
                _Title.Text = title;
            }
        }

        /// <summary>
        /// A null body leaves text, hint and visibility unchanged. Otherwise the hint is replaced
        /// as well, so the default null clears an earlier hint.
        /// </summary>
        public void SetBody(string body, string hint = null)
        {

            if (body != null)
            {
                _Body.Visibility = ViewStates.Visible;
                _Body.Hint = hint;
                _Body.Text = body;

                DisplayMetrics displayMetrics = new DisplayMetrics();
                _windowManager.DefaultDisplay.GetMetrics(displayMetrics);
                float scaleFactor = Android.Provider.Settings.System.GetFloat(_context.ContentResolver, Android.Provider.Settings.System.FontScale, 1);
                if (scaleFactor > 1)
                    scaleFactor = 3;
                else if(scaleFactor < 1)
                {
                    scaleFactor = 0;
                }
                ShowMainInformation();
            }
        }

        /// <summary>
        /// When isTitle is false the text goes to the left number instead. Unlike SetTitle, that
        /// path shows the number even when the text is null.
        /// </summary>
        public void Set(string body, string titleOrNumber, bool isTitle)
        {
            SetBody(body);
            if (isTitle)
                SetTitle(titleOrNumber);
            else
            {
                _Number_L.Visibility = ViewStates.Visible;
                _Number_L.Text = titleOrNumber;
            }
        }

        /// <summary>
        /// Sets the title and the left number without null checks, so both become visible even with
        /// null text.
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
        /// isButton chooses the target. True paints ButtonLayout and stores the id in _ButtonColor.
        /// False paints ClickableSpace and stores it in _BackgroundColor, which ShowBorder(false)
        /// later applies to the outer layout.
        /// </summary>
        public void SetBackgroundColor(int color, bool isButton = true)
        {
            if (isButton)
            {
                _ButtonColor = color;
                View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_ButtonLayout).SetBackgroundResource(_ButtonColor);

            }
            else
            {
                _BackgroundColor = color;
                View.FindViewById<LinearLayout>(Resource.Id.Gen_ListItemButton_ClickableSpace).SetBackgroundResource(_BackgroundColor);
            }
        }

        /// <summary>
        /// When both values are zero the separator is hidden. Width 0 with a height spans the
        /// parent width at that height, and height 0 with a width gives that width at 1; with both
        /// set, both are used. For example (0, 40) gives a 40 by 1 line, all through
        /// ConvertDpToPixels.
        /// </summary>
        public void SetSeparatorSize(double height = 0, double width = 0)
        {
            if (height == 0 && width == 0)
            {
                View.FindViewById<View>(Resource.Id.Gen_ListItemButton_Separator).Visibility = ViewStates.Gone;
            }
            else
            {
                View.FindViewById<View>(Resource.Id.Gen_ListItemButton_Separator).Visibility = ViewStates.Visible;
                LinearLayout.LayoutParams linearLayoutParams;
                if (width == 0)
                {
                    linearLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, ConvertDpToPixels(height));
                }
                else if (height == 0)
                {
                    linearLayoutParams = new LinearLayout.LayoutParams(
                        ConvertDpToPixels(width), ConvertDpToPixels(1));
                }
                else
                {
                    linearLayoutParams = new LinearLayout.LayoutParams(
                        ConvertDpToPixels(width), ConvertDpToPixels(height));
                }
                // Every visible separator gets margins of 4 left and right and 2 top and bottom
                // through ConvertDpToPixels, and is centred horizontally.
                linearLayoutParams.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));
                linearLayoutParams.Gravity = GravityFlags.CenterHorizontal;
                View.FindViewById<View>(Resource.Id.Gen_ListItemButton_Separator).LayoutParameters = linearLayoutParams;
            }
        }

        /// <summary>
        /// Sets only the background colour resource; SetSeparatorSize decides whether the separator
        /// shows.
        /// </summary>
        public void SetSeparatorColor(int resourceColor)
        {
            View.FindViewById<View>(Resource.Id.Gen_ListItemButton_Separator).SetBackgroundResource(resourceColor);
        }
    }
}
