/*
 * Lets the user pick the subject of a new activity from an expandable list of subject groups, with
 * a search box and button that narrow the list to subjects having a word that starts with the
 * typed text. The adapter keeps its own copy of the groups, so each search first rebuilds that
 * copy and then removes non-matching subjects from it. Both the top-bar back and the hardware back
 * key end the page with a Canceled result.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Briteria.UserInterface.Datastore;
using Briteria.UserInterface.UserControls;
using Briteria.Utils;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Select Subject Of New Activity", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class NewActivitySubject : UActivity, View.IOnTouchListener
    {
        UGen_Search _Search;
        ExpandableListView _SubjectGroup;
        UGen_GroupButtons _GroupButtons;

        /// <summary>
        /// Touches on anything but an EditText hide the keyboard and are consumed; the type is
        /// compared exactly, so EditText subclasses count as other views.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            if (v.GetType() != typeof(EditText))
            {
                InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
                return true;
            }
            else
                return false;
        }

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.TopBar_Back;
        }

        /// <summary>
        /// An explicit previousPage wins; otherwise the PreviousPage extra this page received is
        /// passed back unchanged.
        /// </summary>
        public override void OnBack(string previousPage)
        {
            Intent resultIntent = new Intent();
            if(previousPage != null)
                resultIntent.PutExtra("PreviousPage", previousPage);
            else
                resultIntent.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));

            resultIntent.PutExtra("Translation", "LeftToRight");
            SetResult(Result.Canceled,resultIntent);
            Finish();
        }

        /// <summary>
        /// Registers itself as the application's current activity before base.OnCreate runs; the
        /// NewActivitySubjectsPath extra is converted with ToList, so it has to be present.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            (this.Application as UnhandledExceptionApplication).CurrentActivity = this;
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.NewActivitySubject);

            Init(Intent.GetStringArrayListExtra("NewActivitySubjectsPath").ToList());           
            this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            this.RequestedOrientation = ScreenOrientation.Portrait;

            //search
            _Search = new UGen_Search(this);
            _Search.Init(FindViewById<LinearLayout>(Resource.Id.Width_LL), true);
            _Search.SetText("select", "");

            //search image button
            ImageButton _imagebutton = new ImageButton(this);
            _Search.SetButton(_imagebutton);

            //subject list
            _SubjectGroup = FindViewById<ExpandableListView>(Resource.Id.NewActivitySubject_SubjectGroup);
            SubjectGroupListAdapter subjectGroupAdapter = new SubjectGroupListAdapter(this);
            _SubjectGroup.SetAdapter(subjectGroupAdapter);

            //search button click event
            _imagebutton.Click += (o, e) =>
            {
                subjectGroupAdapter.FillSubjectGroup();

                if (_Search.GetText().CompareTo("") != 0)
                {
                    for (int i = 0; i < subjectGroupAdapter.GroupCount; i++)
                    {
                        ActivitySubjectGroup _activityGroup = (ActivitySubjectGroup)subjectGroupAdapter.GetGroup(i);

                        for (int j = 0; j < subjectGroupAdapter.GetChildrenCount(i); j++)
                        {
                            string searchText;
                            searchText = ((ActivitySubject)subjectGroupAdapter.GetChild(i, j)).name;

                            string[] Words = ((ActivitySubject)subjectGroupAdapter.GetChild(i, j)).name.Split(char.Parse(" "));
                            bool flag = false;

                            for (int g = 0; g < Words.Length; g++)
                            {
                                // Words shorter than the search text cannot match and are skipped,
                                // which also keeps Substring in range.
                                if (Words[g].Length >= _Search.GetText().Length)
                                    if (string.Compare(Words[g].Substring(0, _Search.GetText().Length).ToLower(), ((string)_Search.GetText()).ToLower()) == 0)
                                        flag = true;
                            }

                            if (!flag)
                            {
                                // After a removal the index steps back and the child count is read
                                // again, so the subject now in slot j is tested too.
                                _activityGroup.Remove(j);
                                j--;
                            }
                        }
                    }
                }

                subjectGroupAdapter.NotifyDataSetChanged();
            };

            //group buttons
            _GroupButtons = new UGen_GroupButtons(this.ApplicationContext);
            _GroupButtons.Init(FindViewById<LinearLayout>(Resource.Id.NewActivitySubject_BottomLayout), true);
            _GroupButtons.SetNumberCols(2);
        }

        /// <summary>
        /// Back ends the page with Canceled and a left-to-right hint, then still calls the base
        /// handler.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                Intent intent = new Intent(this, typeof(MainMenu));
                intent.PutExtra("Translation", "LeftToRight");
                SetResult(Result.Canceled, intent);
                Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }
    }
}
