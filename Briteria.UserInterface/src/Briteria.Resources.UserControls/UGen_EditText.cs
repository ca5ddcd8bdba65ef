using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Text;


namespace Briteria.Resources.UserControls
{
	/// <summary>
	/// This class generates the View for changing the properties, style and content of a basic Android EditText.
    /// It's a composition of a EditText and TextView as title, with the default Android layout.
	/// </summary>
	class UGen_EditText : UserControl
	{
		
        // Android controls
        private TextView _Title;            //The text displayed as a title
		private TextView _Body;             //The text displayed as the content
		private View _Separator;            //The line to separate each of the elements in the layout


        /// <summary>
        /// Constructor method
        /// </summary>
        /// <param name="context"></param>
		public UGen_EditText(Context context) : base(context)
		{
		}


        /// <summary>
        /// This function returns the id of the EditText layout
        /// </summary>
        /// <returns></returns>
		protected override int ClientResourceId()
		{
			return Resource.Layout.LayoutCustom_EditText;
		}
		

        /// <summary>
        /// Initialization class. This function should be called first and before any other of this class
        /// </summary>
        /// <param name="layout">The layout to add this UserControl to</param>
        /// <param name="attachToRoot">Default value is true. Defines whether to attack or not this UserControl to the given layout</param>
        public override void Init(ViewGroup layout, bool attachToRoot = true)
		{
			//The base class supplies the logic for obtaining the Android elements
			base.Init(layout, attachToRoot);
               				
			//Finds the id of all the elements in this UserControl layout
			_Container = Resource.Id.uCustom_EditText_Container;
			// These lookups use _View, which base.Init fills in, so they must follow that call,
			// and no other method here works before Init.
			_Title = _View.FindViewById<TextView>(Resource.Id.uCustom_EditText_Title);
			_Body = _View.FindViewById<TextView>(Resource.Id.uCustom_EditText_Body);
			_Separator = _View.FindViewById<View>(Resource.Id.uCustom_EditText_Separator);
			
			//This piece of code differentiates the bad display data from the correct ones
			//The information displayed as valid is sans-serif. If this information is not
			//available, the displayed one is simply the hint
			_Body.SetTypeface(Typeface.SansSerif, TypefaceStyle.Italic);
			// Any text change resets the body typeface, so a bold body set through SetTextBold
			// lasts only until the next edit or Set call.
			_Body.AfterTextChanged += delegate
			{
				// An empty body means the hint is what shows, so it stays italic to mark it as not
				// valid data; any real content switches to normal.
				if (_Body.Text.Length == 0)
				{
					_Body.SetTypeface(Typeface.SansSerif, TypefaceStyle.Italic);
				}
				else
				{
					_Body.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
				}
			};			
		}


		/// <summary>
		/// This function performs the body click which triggers the action set to the elements
		/// ButtonUtils.OnClickAction()
		/// </summary>
		public void PerformClick()
		{
			// This fires the click listener attached to the body, if one is set.
			_Body.PerformClick();
		}


        ////Text style functions

        /// <summary>
        /// Sets the text style to the title in the given coordinates. As this layout has only
        /// one row and one col, this function should be called always with the parameters 0,0
        /// </summary>
        /// <param name="row">The only row is 0</param>
        /// <param name="col">The only col is 0</param>
        /// <param name="textStyle">The appearance to set as title</param>
		public void SetTextStyleTitle(int row, int col, int textStyle)
		{
            // Row and col are not used, so the style always goes to the single title.
            _Title.SetTextAppearance(_Context, textStyle);
		}


        /// <summary>
        /// Sets the text style to the content in the given coordinates. As this layout has only
        /// one row and one col, this function should be called always with the parameters 0,0
        /// </summary>
        /// <param name="row">The only row is 0</param>
        /// <param name="col">The only col is 0</param>
        /// <param name="textStyle">The appearance to set as content/body</param>
        public void SetTextStyleBody(int row, int col, int textStyle)
		{
            // Row and col are not used, so the style always goes to the single body.
            _Body.SetTextAppearance(_Context, textStyle);
		}


        /// <summary>
        /// Sets a style Typeface.Bold to the title information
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
        /// Sets the height in dp of the EditText
        /// </summary>
        /// <param name="textHeight"></param>
        public void SetBodyHeight(double textHeight)
		{
			// The height comes in dp and is converted here, so it scales with screen density.
			_Body.SetHeight(ConvertDpToPixels(textHeight));
		}


        /// <summary>
        /// Sets if the EditText is so that it needs only one line, or can adapt to more ones
        /// </summary>
        /// <param name="isSingleLine"></param>
		public void SetBodySingleLine(bool isSingleLine)
		{
			_Body.SetSingleLine(isSingleLine);
		}


        /// <summary>
        /// Sets the number of lines
        /// </summary>
        /// <param name="numLines"></param>
		public void SetBodyLines(int numLines)
		{
			_Body.SetLines(numLines);
		}
		
		
        /// <summary>
        /// Set the given information as title and body content
        /// </summary>
        /// <param name="titleText">The title text</param>
        /// <param name="bodyHint">The body hint (non valid information)</param>
        /// <param name="bodyText">The body content (valid information)</param>
		public void Set(string titleText, string bodyHint, string bodyText)
		{
            //Set the title visibility
			if (titleText != null)
			{
				_Title.Visibility = ViewStates.Visible;
				_Title.Text = titleText;
			}
			else
			{
				// Gone rather than Invisible, so a missing title takes no space in the layout.
				_Title.Visibility = ViewStates.Gone;
			}

            //Set the content/body visibility
            if (bodyHint != null || bodyText != null)
			{
				_Body.Visibility = ViewStates.Visible;
				_Body.Hint = bodyHint;
				// Text is set after Hint, and this assignment fires the change handler, which
				// picks italic or normal from the new length.
				_Body.Text = bodyText;
			}
			else
			{
				// The body is hidden only when both hint and text are null, so empty strings still
				// keep it on screen.
				_Body.Visibility = ViewStates.Gone;
			}
		}


		/// <summary>
        /// Recover the title text information
        /// </summary>
        /// <returns></returns>
		public string GetTitle()
		{
			return _Title.Text;
		}


        /// <summary>
        /// Recover the body hint information
        /// </summary>
        /// <returns></returns>
        public string GetHint()
		{
            return _Body.Hint;
		}


        /// <summary>
        /// Recover the body content information
        /// </summary>
        /// <returns></returns>
        public string GetBody()
		{
            return _Body.Text;
		}


		/// <summary>
        /// Allows to change the size of the fine separator over the EditText
        /// </summary>
        /// <param name="height">The height of the line</param>
        /// <param name="width">The width of the line</param>
		public void SetSeparatorSize(double height = 0, double width = 0)
		{
			//If no values are passed over, the separator is hidden
            if (height == 0 && width == 0)
            {
                // Calling with no arguments hides the separator, because both parameters default
                // to zero.
                _Separator.Visibility = ViewStates.Gone;
            }
			else
			{
                _Separator.Visibility = ViewStates.Visible;

                LinearLayout.LayoutParams layoutParams;

                //If just one value is given, the width or the height
                if (width == 0)
				{
                    layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ConvertDpToPixels(height));
				}
				else if (height == 0)
				{
                    // With only a width given, the line is drawn 1 dp high, so SetSeparatorSize(0,
                    // 100) gives a 100 dp by 1 dp line.
                    layoutParams = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(1));
				}
				else 
				{
                    layoutParams = new LinearLayout.LayoutParams(ConvertDpToPixels(width), ConvertDpToPixels(height));
				}

				//Sets the extra information for the separator
				layoutParams.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(2), ConvertDpToPixels(4), ConvertDpToPixels(2));
				// The centering only shows when the given width is narrower than the parent.
				layoutParams.Gravity = GravityFlags.CenterHorizontal;

				// The new parameters replace any size and margins set by an earlier call.
				_Separator.LayoutParameters = layoutParams;
			}
		}


        /// <summary>
        /// Sets the color of the line
        /// </summary>
        /// <param name="resourceColor"></param>
        public void SetSeparatorColor(int resourceColor)
		{
            _Separator.SetBackgroundResource(resourceColor);
		}
	}
}
