/*
 * Lets the user pick a participation duration in hours and minutes, then hands it back to the
 * calling activity as a whole number of minutes. The launch intent supplies the title, a starting
 * value in minutes and a type that is passed back unchanged. A single TimeSpan field holds the
 * value. The arrow buttons and the two text boxes all write into it, and UpdateValue copies it
 * back into the boxes while a flag stops their change handlers from reading that write back in.
 * Save returns an Ok result with the minutes; cancel and the back path return Canceled with the
 * page to go back to.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Briteria.UserInterface.Utils;
using Briteria.UserInterface.UserControls;
using System.Text.RegularExpressions;
using Java.Lang;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Select time partecipation", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    public class InputPartecipationTime : UActivity, View.IOnTouchListener {
        /// <summary>
        /// Keys for the intent extras read at launch and written into the result. Value carries
        /// minutes, and Type is an integer this page only stores and returns.
        /// </summary>
        public const string InputPartecipationTime_Name = "InputPartecipationTime_Name";
        public const string InputPartecipationTime_Title = "InputPartecipationTime_Title";
        public const string InputPartecipationTime_Value = "InputPartecipationTime_Value";
        public const string InputPartecipationTime_Type = "InputPartecipationTime_Type";

        /// <summary>
        /// The current duration and the only place the value lives; the text boxes are views of it,
        /// rebuilt by UpdateValue.
        /// </summary>
        TimeSpan _timeSpan;
        /// <summary>
        /// Set only while UpdateValue writes the text boxes, so the TextChanged handlers skip
        /// parsing text the code itself produced.
        /// </summary>
        bool _ignoreFromUpdate;
        /// <summary>
        /// Stored as each arrow button's Tag so that one click handler can tell the four buttons
        /// apart.
        /// </summary>
        private enum TimeOperation { HourUp, HourDown, MinuteUp, MinuteDown}
        int _partecipationType;

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;

            base.OnCreate(bundle);
            SetContentView(Resource.Layout.input_partecipation_time);

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            RequestedOrientation = ScreenOrientation.Portrait;

            // Retrieve intent parameters
            var title = Intent.GetStringExtra(InputPartecipationTime_Title);
            FindViewById<TextView>(Resource.Id.textViewTitle).Text = title;

            // The starting value is in minutes and TimeSpan normalizes it, so 125 becomes 2 hours
            // 5 minutes; a missing extra gives zero.
            var initialValue = Intent.GetIntExtra(InputPartecipationTime_Value, 0);
            _timeSpan = new TimeSpan(0, initialValue, 0);

            // -1 when the caller gave no type; it is kept only to be echoed in the save result.
            _partecipationType = Intent.GetIntExtra(InputPartecipationTime_Type, -1);

            // Fills the text boxes from the initial value before their TextChanged handlers are
            // attached.
            UpdateValue();

            //Hour +
            var buttonHourUp = FindViewById<ImageButton>(Resource.Id.imageButtonHourUp);
            buttonHourUp.Tag = (int)TimeOperation.HourUp;
            buttonHourUp.SetImageResource(Resource.Drawable.arrow_up);
            buttonHourUp.SetBackgroundResource(Resource.Drawable.style_imagebutton);
            buttonHourUp.Click += Button_Click;

            //Hour -
            var buttonHourDown = FindViewById<ImageButton>(Resource.Id.imageButtonHourDown);
            buttonHourDown.Tag = (int)TimeOperation.HourDown;
            buttonHourDown.SetImageResource(Resource.Drawable.arrow_down);
            buttonHourDown.SetBackgroundResource(Resource.Drawable.style_imagebutton);
            buttonHourDown.Click += Button_Click;

            //Minute +
            var buttonMinuteUp = FindViewById<ImageButton>(Resource.Id.imageButtonMinuteUp);
            buttonMinuteUp.Tag = (int)TimeOperation.MinuteUp;
            buttonMinuteUp.SetImageResource(Resource.Drawable.arrow_up);
            buttonMinuteUp.SetBackgroundResource(Resource.Drawable.style_imagebutton);
            buttonMinuteUp.Click += Button_Click;

            //Minute -
            var buttonMinuteDown = FindViewById<ImageButton>(Resource.Id.imageButtonMinuteDown);
            buttonMinuteDown.Tag = (int)TimeOperation.MinuteDown;
            buttonMinuteDown.SetImageResource(Resource.Drawable.arrow_down);
            buttonMinuteDown.SetBackgroundResource(Resource.Drawable.style_imagebutton);
            buttonMinuteDown.Click += Button_Click;

            //Hour textbox
            var editHour = FindViewById<EditText>(Resource.Id.editTextHour);
            editHour.TextChanged += (sender, args) =>
            {
                if (_ignoreFromUpdate)
                {
                    return;
                }

                int hour;
                // A failed parse, such as an empty box, leaves hour at 0, so clearing the field
                // sets the hours to zero and keeps the minutes.
                int.TryParse(editHour.Text, out hour);

                if (hour > 99)
                {
                    hour = 99;
                }
                // Rebuilds from the parsed hours plus the current minute part; the hours text is
                // not rewritten here, so the box keeps what the user typed.
                _timeSpan = new TimeSpan(hour, _timeSpan.Minutes, 0);
            };

            //Minute textbox
            var editMinute = FindViewById<EditText>(Resource.Id.editTextMinute);
            editMinute.TextChanged += (sender, args) =>
            {
                if (_ignoreFromUpdate)
                {
                    return;
                }

                int minute;
                int.TryParse(editMinute.Text, out minute);

                // Two digits allow up to 99 minutes. Anything above 59 is clamped to 59 and
                // written back to the box at once, so typing 75 shows 59.
                if (minute > 59)
                {
                    _timeSpan = new TimeSpan((int)_timeSpan.TotalHours, 59, 0);
                    UpdateValue();
                    return;
                }
                // Keeps the whole hours from TotalHours and replaces only the minutes.
                _timeSpan = new TimeSpan((int)_timeSpan.TotalHours, minute, 0);
            };

            // Both boxes take at most two digits through DigitFilter, which is why the clamps
            // above never see more than 99.
            editHour.SetFilters(new IInputFilter[] { new DigitFilter(2)});
            editMinute.SetFilters(new IInputFilter[] { new DigitFilter(2) });

            //Buttons
            var gbut = new UGen_GroupButtons(ApplicationContext);
            gbut.Init(FindViewById<LinearLayout>(Resource.Id.ButtonGroup1), true);
            gbut.SetNumberCols(2);

            var saveButton = new Button(this);
            saveButton.Text = AppResources.ButtonGeneric_save;
            saveButton.Click += (sender, arg) =>
            {
                // The result intent carries the total as whole minutes (2 h 5 min gives 125), the
                // unchanged type and the navigation extras.
                var intent = new Android.Content.Intent(this, typeof(SparePartsDrawing));
                intent.PutExtra(InputPartecipationTime_Value, (int)_timeSpan.TotalMinutes);
                intent.PutExtra(InputPartecipationTime_Type, _partecipationType);
                intent.PutExtra("ReturnedPage", InputPartecipationTime_Name);
                intent.PutExtra("PreviousPage", "SelectSubject");
                intent.PutExtra("Transition", 2); //TransitionEffect.SlideFromLeft
                SetResult(Result.Ok, intent);
                Finish();
            };
            gbut.Set(saveButton);

            var cancelButton = new Button(this);
            cancelButton.Text = AppResources.ButtonGeneric_cancel;
            cancelButton.Click += (sender, arg) =>
            {
                // Cancel goes through the activity's back handling instead of building a result
                // here.
                OnBackPressed();
            };
            gbut.Set(cancelButton);
        }

        /// <summary>
        /// Shared handler for the four arrow buttons. It reads the TimeOperation from the Tag,
        /// adjusts _timeSpan within its limits, then refreshes the text boxes on every click.
        /// </summary>
        private void Button_Click(object sender, EventArgs e)
        {
            var button = (ImageButton)sender;
            if (button.Tag != null)
            {
                switch ((int)button.Tag)
                {
                    case (int)TimeOperation.HourUp:
                        // Hours go up only while the whole hours are below 98, so this button
                        // stops at 98 hours.
                        if((int)_timeSpan.TotalHours < 98)
                        {
                            _timeSpan = _timeSpan.Add(new TimeSpan(1, 0, 0));
                        }
                        break;
                    case (int)TimeOperation.HourDown:
                        if ((int)_timeSpan.TotalHours > 0)
                        {
                            _timeSpan = _timeSpan.Subtract(new TimeSpan(1, 0, 0));
                        }
                        break;
                    case (int)TimeOperation.MinuteUp:
                        // The minute button stops at 99:59. Below that, a minute past :59 carries
                        // into the hour, so 1:59 becomes 2:00.
                        if ((int)_timeSpan.TotalHours == 99 && _timeSpan.Minutes == 59)
                        {
                            break;
                        }

                        _timeSpan = _timeSpan.Add(new TimeSpan(0, 1, 0));
                        break;
                    case (int)TimeOperation.MinuteDown:
                        // Decrements only while the total exceeds one minute, so this button never
                        // takes the value below 1 minute; from 2:00 it gives 1:59.
                        if (_timeSpan.TotalMinutes > 1)
                        {
                            _timeSpan = _timeSpan.Subtract(new TimeSpan(0, 1, 0));
                        }
                        break;
                }
            }

            UpdateValue();
        }

        /// <summary>
        /// Writes the whole hours and the minute part as two-digit text; 125 minutes shows 02 and
        /// 05. The flag is raised around the writes so the TextChanged handlers ignore them.
        /// </summary>
        private void UpdateValue()
        {
            _ignoreFromUpdate = true;
            var editHour = FindViewById<EditText>(Resource.Id.editTextHour);
            editHour.Text = $"{(int)_timeSpan.TotalHours:D2}";
            var editMinute = FindViewById<EditText>(Resource.Id.editTextMinute);
            editMinute.Text = $"{_timeSpan.Minutes:D2}";
            _ignoreFromUpdate = false;
        }

        /// <summary>
        /// When a page opened from here returns data, the transition it asks for is run. A request
        /// to go back to the main menu is recorded in this page's own intent and passed on through
        /// OnBack, so the chain unwinds.
        /// </summary>
        protected override void OnActivityResult (int requestCode, Result resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult (requestCode, resultCode, data);

            var updatePath = data != null;
            if (updatePath)
            {
                //Need to reftesh navigation
                Briteria.UserInterface.Utils.GuiHelper.ExecuteTransition(this, data);

                var action = data.GetStringExtra("PreviousPage");
                if (System.String.Equals(action, "MainMenu", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    Intent.PutExtra("PreviousPage", "MainMenu");
                    OnBack("MainMenu");
                }
            }
        }

        /// <summary>
        /// The exact type check means EditText subclasses also hide the keyboard. Returning true
        /// consumes the touch; returning false lets an EditText handle it.
        /// </summary>
        bool View.IOnTouchListener.OnTouch(View v, MotionEvent e)
        {
            // If the tapped view is not of type EditText, hide the keyboard
            if (v.GetType() != typeof(EditText))
            {
                var inputManager = (InputMethodManager)GetSystemService(Android.Content.Context.InputMethodService);
                inputManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
                return true;
            }
            return false;
        }

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.topInputPartecipationTime;
        }

        /// <summary>
        /// Returns Canceled with the page to go back to: the argument when one is given, otherwise
        /// the PreviousPage this page was launched with.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            var intent = new Android.Content.Intent();
            intent.PutExtra("PreviousPage", previousPage == null ? Intent.GetStringExtra("PreviousPage") : previousPage);
            intent.PutExtra("Transition", 2); //TransitionEffect.SlideFromLeft

            SetResult(Result.Canceled, intent);
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Points the app's broadcast handling at this activity each time it resumes, then
            // refreshes the network status.
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }
    }

    /// <summary>
    /// Input filter that blocks typed input once the field already holds exactly the given number
    /// of digits.
    /// </summary>
    class DigitFilter : Java.Lang.Object, IInputFilter
    {
        private readonly string _regex;

        public DigitFilter(int digit)
        {
            _regex = "^[0-9]{"+ digit +"}$";
        }

        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            // Checks the text as it was before the edit. With DigitFilter(2) and "07" in the box,
            // any typed character is replaced by an empty string; otherwise null keeps the input
            // as typed.
            if (Regex.IsMatch(dest.ToString(), _regex))
            {
                return new Java.Lang.String(string.Empty);
            }

            return null;
        }
    }
}
