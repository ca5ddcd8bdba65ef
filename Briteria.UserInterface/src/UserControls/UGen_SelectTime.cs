/*
 * Shows a time as HH:mm in a tappable row and opens an editor when the row is tapped. Until
 * SetTime(type, minutes) stores a participation type, a tap asks the activity for dialog
 * TIME_DIALOG_ID. Once a type is stored, every tap instead starts InputPartecipationTime with the
 * title, minutes and type. GetTime reads the time back by parsing the displayed text, so it
 * depends on the fixed format the setters write.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.UserControls
{
	class UGen_SelectTime : UserControl
	{
		const int TIME_DIALOG_ID = 0;
		private int _BackgroundColor;
		/// <summary>
		/// Null until the type overload of SetTime runs; whether it is set decides which editor a
		/// tap opens.
		/// </summary>
		private PartecipationTimeType? _type;
		private int? _minutes;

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

			_containerResourceId = Resource.Id.UGen_SelectTime_Container;

			_BackgroundColor = Resource.Color.uGen_transparent;

			_View.FindViewById<LinearLayout>(Resource.Id.UGen_SelectTime_ButtonTime).Clickable = true;
		
			_View.FindViewById<LinearLayout>(Resource.Id.UGen_SelectTime_ButtonTime).Click += delegate(object o, EventArgs e) 
			{
				if (_type == null)
				{
					_activity.ShowDialog(TIME_DIALOG_ID);
					return;
				}
				// A partecipation time: edited in InputPartecipationTime, whose result the page reads.
				var intent = new Intent(_activity, typeof(InputPartecipationTime));
				intent.PutExtra(InputPartecipationTime.InputPartecipationTime_Title, View.FindViewById<TextView>(Resource.Id.UGen_SelectTime_Title).Text);
				// A null minute count is sent as 0.
				intent.PutExtra(InputPartecipationTime.InputPartecipationTime_Value, _minutes ?? 0);
				intent.PutExtra(InputPartecipationTime.InputPartecipationTime_Type, (int)_type);
				_activity.StartActivityForResult(intent, (int)RequestCodes.Default);
			};
			// Starts the display at 00:00, because DateTime.Today has no time part.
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
			// Hours come from characters 0 and 1 of the text and minutes from characters 3 and 4,
			// added to today; for example, "07:45" gives today at 07:45. Text such as "--:--"
			// makes Convert.ToInt32 throw a FormatException.
			time = time.AddHours(Convert.ToInt32(_View.FindViewById<TextView>(Resource.Id.UGen_SelectTime_Value).Text.Substring(0,2)));
			time = time.AddMinutes(Convert.ToInt32(_View.FindViewById<TextView>(Resource.Id.UGen_SelectTime_Value).Text.Substring(3,2)));

			return time;
		}

		public void SetTime(DateTime? time = null)
		{
			if(time == null)
				time = DateTime.Today;
			
			// The invariant culture with HH keeps a two-digit, 24-hour form, which the fixed
			// offsets in GetTime rely on.
			_View.FindViewById<TextView>(Resource.Id.UGen_SelectTime_Value).Text = ((DateTime)time).ToString("HH:mm", CultureInfo.InvariantCulture);
		}

		public void SetTime(PartecipationTimeType type, int? minutes)
		{
			_type = type;
			_minutes = minutes;
			// Minutes are split into whole hours and the remainder, so 135 shows as 02:15; null
			// shows --:--.
			View.FindViewById<TextView>(Resource.Id.UGen_SelectTime_Value).Text = minutes == null ? "--:--" : $"{minutes / 60:D2}:{minutes % 60:D2}";
		}

		public void SetBackgroundColor(int color)
		{
			_BackgroundColor = color;

			_View.FindViewById<LinearLayout>(Resource.Id.UGen_SelectTime_Container).SetBackgroundResource(_BackgroundColor);
		}
	}
}
