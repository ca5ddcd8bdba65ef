using System;
using Android.Util;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using System.Collections.Generic;
using Logger;

namespace Briteria.Resources.UserControls
{

	/// <summary>
	/// This class generates the View for changing the properties, style and content of a basic Android ListView item
    /// It's a composition of TextViews, CheckBoxes and ImageViews, with the default Android layout.
	/// </summary>
	class UGen_ListItemButton : UserControl
	{
		
        // Android controls
		private ImageView _Image, _Arrow;
		/// <summary>
		/// The setter only reaches checkboxes already looked up by ShowCheckBox_. Checkboxes looked
		/// up afterwards keep the clickability from the layout.
		/// </summary>
		public bool CheckBoxEnable 
		{ 
			get { return checkBoxEnable; }
			set 
			{ 
				checkBoxEnable = value;
				if (_CheckBox_L != null)
				{
					_CheckBox_L.Clickable = checkBoxEnable;
				}
				if (_CheckBox_RL != null)
				{
					_CheckBox_RL.Clickable = checkBoxEnable;
				}
				if (_CheckBox_RR != null)
				{
					_CheckBox_RR.Clickable = checkBoxEnable;
				}
			}
		}
        /// <summary>
        /// This is read at click time rather than when handlers are attached, so it can be changed
        /// after ShowCheckBox_RL and ShowCheckBox_RR.
        /// </summary>
        public bool MutualExclusionChecked { get; set; }

		private TextView _Number_L, _Number_R, _Title, _Body;
		private LinearLayout _Number_RContainer, _ImagesLayout;
		private List<ImageView> _Images;
		/// <summary>
		/// Each checkbox stays null until its ShowCheckBox_ method looks it up. The Set, Get and
		/// clickable methods for a checkbox need that call first.
		/// </summary>
		private CheckBox _CheckBox_L, _CheckBox_RL, _CheckBox_RR;
		private bool checkBoxEnable;

        // To change the background of the item according to the theme
        private int _BackgroundColor;   //The body of the item
        private int _ButtonColor;       //The border of the item


        /// <summary>
        /// Constructor method
        /// </summary>
        /// <param name="activity"></param>
		public UGen_ListItemButton(UActivity activity) : base(activity)
		{
		}


        /// <summary>
        /// Constructor method
        /// </summary>
        /// <param name="context"></param>
        public UGen_ListItemButton(Context context) : base(context)
		{
		}


        /// <summary>
        /// This function returns the id of the ListView item layout
        /// </summary>
        /// <returns></returns>
        protected override int ClientResourceId()
		{
			return Resource.Layout.LayoutCustom_ListItemButton;
		}
		

        /// <summary>
        /// Initialization class. This function should be called first and before any other of this class
        /// </summary>
        /// <param name="convertView">The layout to add this UserControl to</param>
		public void Init(View convertView)
		{
			//The base class supplies the logic for obtaining the Android elements
            _View = convertView;
			
			//Finds the common elements in this UserControl layout
			_Container = Resource.Id.uCustom_ListBtn_Container;
            // These hold color resource ids. The view's own background is not touched here, so a
            // reused view keeps whatever colors were applied to it earlier.
            _BackgroundColor = Resource.Color.listItemBackground;
            _ButtonColor = Resource.Color.listItemButton;
            _Title = _View.FindViewById<TextView>(Resource.Id.uCustom_ListBtn_Title);
			_Body = _View.FindViewById<TextView>(Resource.Id.uCustom_ListBtn_Body);
			_Number_L = _View.FindViewById<TextView>(Resource.Id.uCustom_ListBtn_NumberL);
			_Number_RContainer = _View.FindViewById<LinearLayout>(Resource.Id.uCustom_ListBtn_Number_RContainer);
			_Number_R = _View.FindViewById<TextView>(Resource.Id.uCustom_ListBtn_Number_R);
			_ImagesLayout = _View.FindViewById<LinearLayout>(Resource.Id.uCustom_ListBtn_ImagesLayout);
			_Arrow = _View.FindViewById<ImageView>(Resource.Id.uCustom_ListBtn_Arrow);			
			_Image = _View.FindViewById<ImageView>(Resource.Id.uCustom_ListBtn_Logo);
		}


        /// <summary>
        /// Initialization class.
        /// </summary>
        /// <param name="layout">The layout to add this UserControl to</param>
        /// <param name="attachToRoot">Default value is true. Defines whether to attack or not this UserControl to the given layout</param>
        public override void Init (ViewGroup layout, bool attachToRoot = true)
		{
			//The base class supplies the logic for obtaining the Android elements
			base.Init(layout, attachToRoot);

			//Finds the common elements in this UserControl layout
			_Container = Resource.Id.uCustom_ListBtn_Container;
            _BackgroundColor = Resource.Color.listItemBackground;
            _ButtonColor = Resource.Color.listItemButton;
            _Title = _View.FindViewById<TextView>(Resource.Id.uCustom_ListBtn_Title);
			_Body = _View.FindViewById<TextView>(Resource.Id.uCustom_ListBtn_Body);
			_Number_L = _View.FindViewById<TextView>(Resource.Id.uCustom_ListBtn_NumberL);			
			_Number_RContainer = _View.FindViewById<LinearLayout>(Resource.Id.uCustom_ListBtn_Number_RContainer);
			_Number_R = _View.FindViewById<TextView>(Resource.Id.uCustom_ListBtn_Number_R);
			_ImagesLayout = _View.FindViewById<LinearLayout>(Resource.Id.uCustom_ListBtn_ImagesLayout);
			_Arrow = _View.FindViewById<ImageView>(Resource.Id.uCustom_ListBtn_Arrow);
			_Image = _View.FindViewById<ImageView>(Resource.Id.uCustom_ListBtn_Logo);
		}


		public void Hide()
		{
            _View.Visibility = ViewStates.Gone;
        }


        /// <summary>
		/// Sets a big border over the list item, surrounding the rectangle TextView that
		/// surrounds all the content
		/// </summary>
		/// <param name="showBorder">Is it needed a border?</param>
		public void ShowBorder(bool showBorder)
		{
			//If not, the colour is simply the background
			if (!showBorder)
			{
                // Passing true changes nothing; a visible border comes only from SetBorder.
                _View.FindViewById<LinearLayout>(Resource.Id.uCustom_ListBtn_Container_LinearLayout).SetBackgroundResource(_BackgroundColor);
			}
		}


		/// <summary>
		/// Sets the border over the view given by the first parameter,
		/// with the thickness given by the second
		/// </summary>
		/// <param name="borderColor">The colour of the background view (border)</param>
		/// <param name="borderSize">The thickness of the border [By default is 0.5dp]</param>
		public void SetBorder(int borderColor, double borderSize = 0.5)
		{
			//First sets the background viewview
            _View.FindViewById<LinearLayout>(Resource.Id.uCustom_ListBtn_Container_LinearLayout).SetBackgroundResource(borderColor);

			//And then the padding, equaly on each side
			_View.FindViewById<LinearLayout>(Resource.Id.uCustom_ListBtn_Container_LinearLayout).SetPadding(
                    ConvertDpToPixels(borderSize),
                    ConvertDpToPixels(borderSize),
                    ConvertDpToPixels(borderSize),
                    ConvertDpToPixels(borderSize));
		}


        /// <summary>
        /// Sets the border over the view given by the first parameter,
        /// with the thickness given by the second. Both are required
        /// </summary>
        /// <param name="borderColor">The colour of the background view (border)</param>
        /// <param name="left">The thickness of the left border in dp</param>
        /// <param name="top">The thickness of the top border in dp</param>
        /// <param name="right">The thickness of the right border in dp</param>
        /// <param name="bottom">The thickness of the bottom border in dp</param>
        public void SetBorder(int borderColor, double left, double top, double right, double bottom)
		{
			//First sets the background viewview
            _View.FindViewById<LinearLayout>(Resource.Id.uCustom_ListBtn_Container_LinearLayout).SetBackgroundResource(borderColor);
			
			//And then the padding, equaly on each side
			_View.FindViewById<LinearLayout>(Resource.Id.uCustom_ListBtn_Container_LinearLayout).SetPadding(
                    ConvertDpToPixels(left),
                    ConvertDpToPixels(top),
                    ConvertDpToPixels(right),
                    ConvertDpToPixels(bottom));
		}


        /// <summary>
        /// Sets the border over the view given by the first parameter,
        /// with the thickness given by the second. Both are required
        /// </summary>
        /// <param name="borderColor">The colour of the background view (border)</param>
        /// <param name="left">The thickness of the left border in dp</param>
        /// <param name="top">The thickness of the top border in dp</param>
        /// <param name="right">The thickness of the right border in dp</param>
        /// <param name="bottom">The thickness of the bottom border in dp</param>
        public void SetBorderInner(int borderColor, double left, double top, double right, double bottom)
		{
			//First sets the background viewview
			_View.FindViewById<LinearLayout>(Resource.Id.uCustom_ListBtn_Container2_LinearLayout).SetBackgroundResource(borderColor);

			//And then the padding, equaly on each side
			_View.FindViewById<LinearLayout>(Resource.Id.uCustom_ListBtn_Container2_LinearLayout).SetPadding(
                    ConvertDpToPixels(left),
                    ConvertDpToPixels(top),
                    ConvertDpToPixels(right),
                    ConvertDpToPixels(bottom));
		}
        

        ////Text style functions

        /// <summary>
        /// Sets the text style to the title information
        /// </summary>
        /// <param name="textStyle">The appearance to set to the title</param>
		public void SetTextStyleTitle(int textStyle)
		{
            _Title.SetTextAppearance(_Activity.ApplicationContext, textStyle);
		}


        /// <summary>
        /// Sets the text style to the content/body information
        /// </summary>
        /// <param name="textStyle">The appearance to set to the body content</param>
        public void SetTextStyleBody(int textStyle)
		{
            _Body.SetTextAppearance(_Activity.ApplicationContext, textStyle);
		}


        /// <summary>
        /// Sets the text style to the number on the left information
        /// </summary>
        /// <param name="textStyle">The appearance to set to the left number</param>
        public void SetTextStyleNumber_L(int textStyle)
		{
            _Number_L.SetTextAppearance(_Activity.ApplicationContext, textStyle);
		}


        /// <summary>
        /// Sets the text style to the number on the right information
        /// </summary>
        /// <param name="textStyle">The appearance to set to right number</param>
        public void SetTextStyleNumber_R(int textStyle)
		{
            _Number_R.SetTextAppearance(_Activity.ApplicationContext, textStyle);
		}


        /// <summary>
        /// Sets the same text style to everything, the title, body and numbers
        /// </summary>
        /// <param name="textStyle">The appearance to set to all the information</param>
        public void SetTextStyle(int textStyle)
		{
			SetTextStyleTitle(textStyle);
			SetTextStyleBody(textStyle);
			SetTextStyleNumber_L(textStyle);
			SetTextStyleNumber_R(textStyle);
		}


        /// <summary>
        /// Sets the colour of the body text
        /// </summary>
        /// <param name="setColor"></param>
        public void SetTextColor(Color setColor)
		{
			_Body.SetTextColor(setColor);
		}


        /// <summary>
        /// Sets a style Typeface.Bold to the text that corresponds to the content
        /// </summary>
        /// <param name="isBold">Default value is true. True is bold, and false is normal</param>
        /// <param name="isTitle">Default is title. True to affect the title, false the body/content</param>
        public void SetTextBold(bool isBold = true, bool isTitle = true)
		{
			//If a bold text is needed
			if (isTitle)
			{
				if (isBold)
				{
                    // SetTypeface replaces the font family with SansSerif, overriding any family
                    // that came from a text appearance.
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
        /// Used to set the vehicle brand logo or the button image (left hand side image (70dp x 70dp))
        /// </summary>
        /// <param name="image"></param>
        public void SetLogoImage(int image)
		{
			// The image becomes visible once set, and nothing in this class hides it again.
			_Image.SetImageResource(image);
			_Image.Visibility = ViewStates.Visible;
		}


        /// <summary>
        /// Used to set the vehicle brand logo or the button image using the URI (left hand side image (70dp x 70dp))
        /// </summary>
        /// <param name="image"></param>
        public void SetImageFromURI(string image)
		{
			_Image.SetImageURI(Android.Net.Uri.Parse(image));
			_Image.Visibility = ViewStates.Visible;
		}


        /// <summary>
        /// Sets a list of image information to be displayed in the middle/bottom of the item
        /// </summary>
        /// <param name="listImages"></param>
        public void SetListImages(List<int> listImages)
		{
			// The layout is made visible before ShowMainInformation so that the check counts the
			// images. With an empty list the section still opens, but holds no icons.
			_ImagesLayout.Visibility = ViewStates.Visible;
			ShowMainInformation();

			// Clearing first makes a repeated call replace the icons rather than add to them.
			_ImagesLayout.RemoveAllViews();
			_Images = new List<ImageView>();
			// One 25x25 dp LayoutParams instance is shared by every icon.
			var buttonParams = new LinearLayout.LayoutParams(ConvertDpToPixels(25), ConvertDpToPixels(25));
			buttonParams.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
                                
			for (int i = 0; i < listImages.Count; i++)
			{
                var image = new ImageView(_Activity);
                image.SetImageResource(listImages[i]);
                _ImagesLayout.AddView(image, buttonParams);
			}
        }


        /// <summary>
        /// With this function it's possible to enable or disable the CheckBox on the Left
        /// </summary>
        /// <param name="showCheckBox"></param>
        public void ShowCheckBox_L(bool showCheckBox = true)
		{
            _CheckBox_L = _View.FindViewById<CheckBox>(Resource.Id.uCustom_ListBtn_CheckBoxL);

            if (showCheckBox)
			{
				_CheckBox_L.Visibility = ViewStates.Visible;
			}
			else
			{
				_CheckBox_L.Visibility = ViewStates.Gone;
            }			
		}


        /// <summary>
        /// With this function it's possible to enable or disable the first CheckBox on the right
        /// </summary>
        /// <param name="showCheckBox"></param>
        public void ShowCheckBox_RL(bool showCheckBox = true)
		{
			_CheckBox_RL = _View.FindViewById<CheckBox>(Resource.Id.uCustom_ListBtn_CheckBoxRL);

            if (showCheckBox)
			{
				_CheckBox_RL.Visibility = ViewStates.Visible;
			}
			else
			{
				_CheckBox_RL.Visibility = ViewStates.Gone;
            }

            ShowMainInformation();

            // This handler reads _CheckBox_RR, so when MutualExclusionChecked is true,
            // ShowCheckBox_RR must have run before the first click. Each call adds another
            // handler; every copy performs the same uncheck.
            _CheckBox_RL.Click += (s, arg) =>
            {
                // Click fires after the checkbox has toggled itself, so checking RL clears RR.
                // With the flag set, clicks never leave both checked.
                if (MutualExclusionChecked && _CheckBox_RR.Checked)
                {
                    _CheckBox_RR.Checked = false;
                }
            };
        }


        /// <summary>
        /// With this function it's possible to enable or disable the second CheckBox on the right
        /// </summary>
        /// <param name="showCheckBox"></param>
        public void ShowCheckBox_RR(bool showCheckBox = true)
		{
			_CheckBox_RR = _View.FindViewById<CheckBox>(Resource.Id.uCustom_ListBtn_CheckBoxRR);

            if (showCheckBox)
			{
				_CheckBox_RR.Visibility = ViewStates.Visible;
			}
			else
			{
				_CheckBox_RR.Visibility = ViewStates.Gone;
            }

            ShowMainInformation();

            // This is the mirror of the RL handler, and it needs ShowCheckBox_RL to have run first
            // when MutualExclusionChecked is true.
            _CheckBox_RR.Click += (s, arg) =>
            {
                if (MutualExclusionChecked && _CheckBox_RL.Checked)
                {
                    _CheckBox_RL.Checked = false;
                }
            };
        }


        /// <summary>
        /// Sets if the CheckBox can be clickable
        /// </summary>
        /// <param name="isClickable"></param>
        public void SetCheckBox_RClickable(bool isClickable = true)
		{
			// Both right checkboxes must have been looked up through ShowCheckBox_RL and
			// ShowCheckBox_RR.
			_CheckBox_RL.Clickable = isClickable;
			_CheckBox_RR.Clickable = isClickable;
		}


        /// <summary>
        /// Sets the valur of the CheckBox on the left
        /// </summary>
        /// <param name="check"></param>
        public void SetCheckBox_L(bool check = true)
		{
			_CheckBox_L.Checked = check;
		}


        /// <summary>
        /// Returns the value of the CheckBox on the left
        /// </summary>
        /// <returns></returns>
        public bool GetCheckBox_L()
		{
			return _CheckBox_L.Checked;
		}


        /// <summary>
        /// Sets the value of the first CheckBox on the right hand side
        /// </summary>
        /// <param name="check"></param>
        public void SetCheckBox_RL(bool check = true)
		{
			_CheckBox_RL.Checked = check;
		}


        /// <summary>
        /// Returns the value of the first CheckBox on the right hand side
        /// </summary>
        /// <returns></returns>
        public bool GetCheckBox_RL()
		{
			return _CheckBox_RL.Checked;
		}


        /// <summary>
        /// Sets the value of the second CheckBox on the right hand side
        /// </summary>
        /// <param name="check"></param>
        public void SetCheckBox_RR(bool check = true)
		{
			_CheckBox_RR.Checked = check;
		}


        /// <summary>
        /// Returns the value of the second CheckBox on the right hand side
        /// </summary>
        /// <returns></returns>
        public bool GetCheckBox_RR()
		{
			return _CheckBox_RR.Checked;
		}


        /// <summary>
        /// Select the arrow over the right hand side of the item
        /// </summary>
        /// <param name="arrow">The arrow image</param>
        public void SetImageArrow(int arrow = 0)
		{
			//Enable the arrow if it has been given an image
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


        /// <summary>
        /// Select the color of the arrow over the right hand side of the item
        /// </summary>
        /// <param name="color">The arrow color</param>
        public void SetArrowColor(int color)
		{
			// The color is set as the arrow's background, so it fills the area behind the image
			// rather than tinting it.
			_Arrow.SetBackgroundResource(color);
		}


        /// <summary>
        /// This function sets a number over the right hand side of the item
        /// </summary>
        /// <param name="number_R">The number to show, if some</param>
        public void SetNumber_R(int? number_R)
		{
			//If no number is given, don't show
			if (number_R == null)
			{
				// Invisible rather than Gone keeps the number's space, so rows line up whether or
				// not they have a number. The text section is not re-evaluated here; it changes on
				// the next SetBody, Set, SetListImages or ShowCheckBox_R call.
				_Number_RContainer.Visibility = ViewStates.Invisible;
			}
			else
			{
				//Show the number
				_Number_R.Text = number_R.ToString();
				_Number_RContainer.Visibility = ViewStates.Visible;
            }
		}


        /// <summary>
        /// In the item, the information is divided in two important sections: the top one with the title and numbers (5dp vertical), 
        /// and the bottom one with the body and numbers/values (15dp vertical). This function, generates the bottom layout containing the body data
        /// </summary>
        private void ShowMainInformation()
		{
			// Both Invisible and Gone count as hidden, so a null number alone does not keep the
			// text section open.
			if (_Body.Visibility == ViewStates.Visible || _Number_RContainer.Visibility == ViewStates.Visible || _ImagesLayout.Visibility == ViewStates.Visible)
			{
				_View.FindViewById<LinearLayout>(Resource.Id.uCustom_ListBtn_TextLayout).Visibility = ViewStates.Visible;
			}
			else
            {
                _View.FindViewById<LinearLayout>(Resource.Id.uCustom_ListBtn_TextLayout).Visibility = ViewStates.Gone;
            }
        }


        /// <summary>
        /// Return the title content
        /// </summary>
        /// <returns></returns>
        public string GetTitle()
		{
			return _Title.Text;
        }


        /// <summary>
        /// Return the body hint information
        /// </summary>
        /// <returns></returns>
        public string GetHint()
		{
			return _Body.Hint;
        }


        /// <summary>
        /// Return the body content
        /// </summary>
        /// <returns></returns>
        public string GetBody()
		{
			return _Body.Text;
        }


		/// <summary>
        /// Sets the title information
        /// </summary>
        /// <param name="title"></param>
        public void SetTitle(string title)
		{
			// A null title leaves the previous text and visibility in place; an empty string shows
			// an empty title.
			if (title != null)
			{
				_Title.Visibility = ViewStates.Visible;
				_Title.Text = title;
			}
		}


		/// <summary>
        /// Sets the body content information
        /// </summary>
        /// <param name="body"></param>
        /// <param name="hint"></param>
        public void SetBody(string body, string hint = null)
		{
			// A null body leaves the body and hint unchanged. Otherwise the hint is always
			// replaced, and with the default null any earlier hint is cleared.
			if (body != null)
			{
				_Body.Visibility = ViewStates.Visible;
				_Body.Hint = hint;
				_Body.Text = body;

				ShowMainInformation();
			}
		}


		/// <summary>
        /// Sets the title content over the item
        /// </summary>
        /// <param name="body"></param>
        /// <param name="titleOrNumber"></param>
        /// <param name="isTitle"/>If there's a title, it will set the title object as a title, else the number object as a number
        public void Set(string body, string titleOrNumber, bool isTitle) 
		{
			SetBody(body);

			if(isTitle)
			{
				SetTitle(titleOrNumber);
			}
			else
			{
				// Number_L is not part of the ShowMainInformation check, so showing it needs no
				// refresh.
				_Number_L.Visibility = ViewStates.Visible;
				_Number_L.Text = titleOrNumber;
			}
			
		}


		/// <summary>
        /// Sets the title and number contents over the item
        /// </summary>
        /// <param name="body"></param>
        /// <param name="title"></param>
        /// <param name="number"></param>
        public void Set(string body, string title, string number) 
		{
			SetBody(body);

			// Unlike SetTitle, this overload writes a null title as well and still makes the title
			// visible.
			_Title.Text = title;
			_Title.Visibility = ViewStates.Visible;

			_Number_L.Text = number;
			_Number_L.Visibility = ViewStates.Visible;

			// SetBody refreshes the text section only for a non-null body, so it is refreshed
			// again here.
			ShowMainInformation();
		}


        /// <summary>
        /// Sets a color to the background item information. The main background is a rectangle TextView, surrounding the 
        /// number, the arrow and the other textview that contains the info. This textview can be set a border, which is here
        /// resolved.
        /// </summary>
        /// <param name="color">The color to set</param>
        /// <param name="isButton">The element to change the colour, the border or the main background</param>
        public void SetBackgroundColor(int color, bool isButton = true)
		{
			//Set the colour to the border surrounding the item/listelement
			//or to the main item background
			if (isButton)
            {
                // With the default isButton, the border view gets the color; false colors the main
                // container.
                _ButtonColor = color;
                _View.FindViewById<LinearLayout>(Resource.Id.uCustom_ListBtn_ButtonColor)
					.SetBackgroundResource(_ButtonColor);
            }
			else
            {
                _BackgroundColor = color;
				_View.FindViewById<LinearLayout>(Resource.Id.uCustom_ListBtn_Container)
					.SetBackgroundResource(_BackgroundColor);
			}
        }


        /// <summary>
        /// Allows to change the size of the fine separator over the item
        /// </summary>
        /// <param name="height">The height of the line</param>
        /// <param name="width">The width of the line</param>
		public void SetSeparatorSize(double height = 0, double width = 0)
		{
			//If no values are passed over, the separator is hidden
			if (height == 0 && width == 0)
			{
				_View.FindViewById<View>(Resource.Id.uCustom_ListBtn_Separator).Visibility = ViewStates.Gone;
			}
			else
            {
                _View.FindViewById<View>(Resource.Id.uCustom_ListBtn_Separator).Visibility = ViewStates.Visible;

                LinearLayout.LayoutParams layoutParams;

				//For example, if just one value is given, the width or the height
				if (width == 0)
                {
                    // Only a height gives a full-width horizontal line.
                    layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ConvertDpToPixels(height));
                }
				else if (height == 0)
                {
                    // Only a width gives a line of that width and 1 dp height.
                    layoutParams = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(1));
                }
				else 
				{
					//if not, both
                    layoutParams = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(height));
                }

				//Sets the extra information for the separator
				layoutParams.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));
				// Centering matters only when the line is narrower than its parent.
				layoutParams.Gravity = GravityFlags.CenterHorizontal;

				_View.FindViewById<View>(Resource.Id.uCustom_ListBtn_Separator).LayoutParameters = layoutParams;
			}
        }


        /// <summary>
        /// Sets the color of the line
        /// </summary>
        /// <param name="resourceColor"></param>
        public void SetSeparatorColor(int resourceColor)
		{
            // resourceColor is a resource id, not an ARGB value.
            _View.FindViewById<View>(Resource.Id.uCustom_ListBtn_Separator).SetBackgroundResource(resourceColor);
        }
	}
}
