/*
 * Runs a bar of up to three toggle buttons, each with an image and a label, tracking selection in
 * the ButtonNIsClick flags and showing it through background resources. After Init all three flags
 * are true. A tap on a selected button clears it only while another button is still selected, so a
 * tap never clears the last true flag. A tap on an unselected button selects it and, when
 * MutualExclusionChecked is true, clears the others. SetButtonClicked selects exactly one button
 * directly, and the colour setters affect only backgrounds applied by later taps or calls.
 */
using Android.Views;
using Android.Widget;
using Android.Content;
using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.UserControls
{
	class UGen_TabButton : UserControl
	{		
		/// <summary>
		/// Resource id applied to the three horizontal separators in Init.
		/// </summary>
		private int _BackgroundColor;
		/// <summary>
		/// Backgrounds for selected and unselected buttons, held as resource ids; Init starts them
		/// at fixed numeric ids.
		/// </summary>
		private int _ClickButtonColor;
		private int _NoClickButtonColor;
		private bool _ShowButton3;


		//Deben ser empleados con responsabilidad, ya que podrian dejar todos los botones sin seleccionar, en caso de estar en true
		public bool MutualExclusionChecked {get;set;}
		/// <summary>
		/// Selection flags read by the click handlers; setting them directly does not repaint the
		/// buttons.
		/// </summary>
		public bool Button1IsClick {get;set;}
		public bool Button2IsClick {get;set;}
		public bool Button3IsClick {get;set;}

		/// <summary>
		/// Write-only; it changes visibility alone and leaves Button1IsClick as it is.
		/// </summary>
		public bool ShowButton1
		{
			set { View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button1).Visibility = value ? ViewStates.Visible : ViewStates.Gone; }
		}

		/// <summary>
		/// Hides or shows button 3 together with its separator; the handlers for buttons 1 and 2
		/// treat a hidden button 3 as unselected when deciding whether they may clear.
		/// </summary>
		public bool ShowButton3
		{
			get { return _ShowButton3; }
			set
			{
				_ShowButton3 = value;
				
				if(_ShowButton3)
				{
					_View.FindViewById<View>(Resource.Id.UGen_TabButton_VerticalSeparator2).Visibility = ViewStates.Visible;
					_View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button3).Visibility = ViewStates.Visible;
				}
				else
				{
					_View.FindViewById<View>(Resource.Id.UGen_TabButton_VerticalSeparator2).Visibility = ViewStates.Gone;
					_View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button3).Visibility = ViewStates.Gone;
				}
			}
		}


		//CONSTRUCTORS AND INITIALIZATIONS
		public UGen_TabButton(Context context)
			:base(context) { }


		protected override int ClientResourceId()
		{
			return Resource.Layout.UGen_TabButton;
		}

		public override void Init(ViewGroup layout, bool attachToRoot = true)
		{
			base.Init(layout, attachToRoot);

			_containerResourceId = Resource.Id.UGen_TabButton_Container;

			// The separators start with the light grey resource; SetBackground replaces it later.
			_BackgroundColor = Resource.Color.uGen_lightGray;
			_ClickButtonColor = 2131034119;
			_NoClickButtonColor = 2131034117;

			LinearLayout _Button1 = _View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button1);
			LinearLayout _Button2 = _View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button2);
			LinearLayout _Button3 = _View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button3);


			_View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_HorizontalSeparator1).SetBackgroundResource(_BackgroundColor);

			_View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_HorizontalSeparator2).SetBackgroundResource(_BackgroundColor);

			_View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_HorizontalSeparator3).SetBackgroundResource(_BackgroundColor);

			MutualExclusionChecked = false;
			ShowButton3 = true;
			Button1IsClick = true;


			//EVENTS
			_Button1 = _View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button1);
			// Each button starts with the UGen_TabButton_Click drawable; later taps switch between
			// _ClickButtonColor and _NoClickButtonColor.
			_Button1.SetBackgroundResource(Resource.Drawable.UGen_TabButton_Click);
			_Button1.Click += (sender, arg) =>
			{
				// Example: right after Init all flags are true, so a first tap on button 1 finds
				// button 2 selected, clears button 1 and returns; a second tap then selects it
				// again.
				if(Button1IsClick)
				{
					if(Button2IsClick || (Button3IsClick && _Button3.Visibility == ViewStates.Visible))
					{
						Button1IsClick = false;
						_Button1.SetBackgroundResource(_NoClickButtonColor);
						return;
					}
				}

				if(!Button1IsClick)
				{
					Button1IsClick = true;
					_Button1.SetBackgroundResource(_ClickButtonColor);

					// With mutual exclusion on, selecting button 1 clears button 2 and clears
					// button 3 only if it is visible, so a hidden button 3 keeps its flag.
					if(MutualExclusionChecked)
					{
						Button2IsClick = false;
						_Button2.SetBackgroundResource(_NoClickButtonColor);
						if(_Button3.Visibility == ViewStates.Visible)
						{
							Button3IsClick = false;
							_Button3.SetBackgroundResource(_NoClickButtonColor);
						}
					}
				}
			};

			Button2IsClick = true;
			_Button2 = _View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button2);
			_Button2.SetBackgroundResource(Resource.Drawable.UGen_TabButton_Click);
			_Button2.Click += (sender, arg) =>
			{
				if(Button2IsClick)
				{
					if(Button1IsClick || (Button3IsClick && _Button3.Visibility == ViewStates.Visible))
					{
						Button2IsClick = false;
						_Button2.SetBackgroundResource(_NoClickButtonColor);
						return;
					}
				}

				if(!Button2IsClick)
				{
					Button2IsClick = true;
					_Button2.SetBackgroundResource(_ClickButtonColor);

					if(MutualExclusionChecked)
					{
						Button1IsClick = false;
						_Button1.SetBackgroundResource(_NoClickButtonColor);
						if(_Button3.Visibility == ViewStates.Visible)
						{
							Button3IsClick = false;
							_Button3.SetBackgroundResource(_NoClickButtonColor);
						}
					}
				}
			};

			Button3IsClick = true;
			_Button3 = _View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button3);
			_Button3.SetBackgroundResource(Resource.Drawable.UGen_TabButton_Click);
			_Button3.Click += (sender, arg) =>
			{
				if(Button3IsClick)
				{
					// Button 3 checks only the flags of buttons 1 and 2, not their visibility.
					if(Button1IsClick || Button2IsClick)
					{
						Button3IsClick = false;
						_Button3.SetBackgroundResource(_NoClickButtonColor);
						return;
					}
				}
					
				if(!Button3IsClick)
				{
					Button3IsClick = true;
					_Button3.SetBackgroundResource(_ClickButtonColor);

					if(MutualExclusionChecked)
					{
						Button1IsClick = false;
						_Button1.SetBackgroundResource(_NoClickButtonColor);
						Button2IsClick = false;
						_Button2.SetBackgroundResource(_NoClickButtonColor);
					}
				}
			};
		}
			
		/// <summary>
		/// Selects exactly one of buttons 1 to 3, whatever MutualExclusionChecked is; any other
		/// number changes nothing.
		/// </summary>
		public void SetButtonClicked(int buttonNumber)
		{
			LinearLayout _Button1 = _View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button1);
			LinearLayout _Button2 = _View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button2);
			LinearLayout _Button3 = _View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button3);

			switch(buttonNumber)
			{
				case 1:
					_Button1.SetBackgroundResource(_ClickButtonColor);
					_Button2.SetBackgroundResource(_NoClickButtonColor);
					_Button3.SetBackgroundResource(_NoClickButtonColor);
					Button1IsClick = true;
					Button2IsClick = false;
					Button3IsClick = false;
					break;

				case 2:
					_Button1.SetBackgroundResource(_NoClickButtonColor);
					_Button2.SetBackgroundResource(_ClickButtonColor);
					_Button3.SetBackgroundResource(_NoClickButtonColor);
					Button1IsClick = false;
					Button2IsClick = true;
					Button3IsClick = false;
					break;

				case 3:
					_Button1.SetBackgroundResource(_NoClickButtonColor);
					_Button2.SetBackgroundResource(_NoClickButtonColor);
					_Button3.SetBackgroundResource(_ClickButtonColor);
					Button1IsClick = false;
					Button2IsClick = false;
					Button3IsClick = true;
					break; 
			}
		}

		public void SetButton1(int image, string text)
		{
			_View.FindViewById<ImageView>(Resource.Id.UGen_TabButton_Image1).SetImageResource(image);
			_View.FindViewById<TextView>(Resource.Id.UGen_TabButton_TextView1).Text = text;
		}

		public void SetButton2(int image, string text)
		{
			_View.FindViewById<ImageView>(Resource.Id.UGen_TabButton_Image2).SetImageResource(image);
			_View.FindViewById<TextView>(Resource.Id.UGen_TabButton_TextView2).Text = text;
		}

		public void SetButton3(int image, string text)
		{
			_View.FindViewById<ImageView>(Resource.Id.UGen_TabButton_Image3).SetImageResource(image);
			_View.FindViewById<TextView>(Resource.Id.UGen_TabButton_TextView3).Text = text;
		}


		/// <summary>
		/// The same appearance goes to all three labels, through the activity's application
		/// context.
		/// </summary>
		public void SetTextStyle(int textStyle)
		{
			_View.FindViewById<TextView>(Resource.Id.UGen_TabButton_TextView1).SetTextAppearance(_activity.ApplicationContext, textStyle);
			_View.FindViewById<TextView>(Resource.Id.UGen_TabButton_TextView2).SetTextAppearance(_activity.ApplicationContext, textStyle);
			_View.FindViewById<TextView>(Resource.Id.UGen_TabButton_TextView3).SetTextAppearance(_activity.ApplicationContext, textStyle);
		}

		/// <summary>
		/// Only the three horizontal separators change; button backgrounds keep their selection
		/// colours.
		/// </summary>
		public void SetBackground(int color)
		{
			_View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_HorizontalSeparator1).SetBackgroundResource(color);

			_View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_HorizontalSeparator2).SetBackgroundResource(color);

			_View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_HorizontalSeparator3).SetBackgroundResource(color);
		}


		/// <summary>
		/// Only the stored id changes; buttons already painted keep their background until the next
		/// tap or SetButtonClicked call.
		/// </summary>
		public void SetClickButtonColor(int color)
		{
			_ClickButtonColor = color;
		}

		public void SetNoClickButtonColor(int color)
		{
			_NoClickButtonColor = color;
		}
	}
}
