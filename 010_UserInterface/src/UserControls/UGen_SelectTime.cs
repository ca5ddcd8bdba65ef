using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;

namespace Briteria.Resources.UserControls
{
	class UGen_SelectTime : UserControl
	{
		const int TIME_DIALOG_ID = 0;
		private int _BackgroundColor;

		//CONSTRUCTOR AND INITIALIZATIONS
		public UGen_SelectTime (UActivity activity)
			:base(activity){}


		protected override int ClientResourceId()
		{
			return Resource.Layout.UGen_SelectTime;
		}

		public override void Init(ViewGroup layout, bool attachToRoot = true)
		{
			base.Init(layout, attachToRoot);

			_Container = Resource.Id.UGen_SelectTime_Container;

			_BackgroundColor = Resource.Color.uGen_transparent;

			_View.FindViewById<LinearLayout>(Resource.Id.UGen_SelectTime_ButtonTime).Clickable = true;
		
			_View.FindViewById<LinearLayout>(Resource.Id.UGen_SelectTime_ButtonTime).Click += delegate(object o, EventArgs e) 
			{
				_Activity.ShowDialog(TIME_DIALOG_ID);
			};
			SetTime();
		}
			


		public void SetTextBold(bool isBold = true, bool isTitle = true)
		{
			if(isTitle)
			{
				if(isBold)
					_View.FindViewById<TextView>(Resource.Id.UGen_SelectTime_Title).SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
				else
					_View.FindViewById<TextView>(Resource.Id.UGen_SelectTime_Title).SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
			}
			else
			{
				if(isBold)
					_View.FindViewById<TextView>(Resource.Id.UGen_SelectTime_Value).SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
				else
					_View.FindViewById<TextView>(Resource.Id.UGen_SelectTime_Value).SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
			}
		}

		public void SetText(string text)
		{
			_View.FindViewById<TextView>(Resource.Id.UGen_SelectTime_Title).Text = text;
		}

		public DateTime GetTime()
		{
			DateTime time;

			time = DateTime.Today;
			time = time.AddHours(Convert.ToInt32(_View.FindViewById<TextView>(Resource.Id.UGen_SelectTime_Value).Text.Substring(0,2)));
			time = time.AddMinutes(Convert.ToInt32(_View.FindViewById<TextView>(Resource.Id.UGen_SelectTime_Value).Text.Substring(3,2)));

			return time;
		}

		public void SetTime(DateTime? time = null)
		{
			if(time == null)
				time = DateTime.Today;
			
			_View.FindViewById<TextView>(Resource.Id.UGen_SelectTime_Value).Text = ((DateTime)time).ToString("HH:mm", CultureInfo.InvariantCulture);
		}

		public void SetBackgroundColor(int color)
		{
			_BackgroundColor = color;

			_View.FindViewById<LinearLayout>(Resource.Id.UGen_SelectTime_Container).SetBackgroundResource(_BackgroundColor);
		}
	}
}
