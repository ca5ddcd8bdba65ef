/*
 * Wraps the control_search layout as a search box: an EditText whose font is italic while it is
 * empty and normal once text is typed, plus an image button. Key handling on the EditText hides
 * the soft keyboard on Enter, sends a Back key-up to the activity, and carries out deletions
 * itself on a Delete key-up. SetButton forwards a touch-up on the search image to another button,
 * and GetText returns the current query. Init has to run before the other methods, because it
 * looks up the views they use.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Briteria.Logger;
using Briteria.UserInterface;
using Briteria.UserInterface.Pages;
using System;
using Resource = Briteria.UserInterface.Resource;

namespace Briteria.UserInterface.UserControls
{
    internal class UGen_Search : UserControl
    {
        private EditText _editSearch;
        private ImageButton _buttonSearch;

        public UGen_Search(UActivity activity) : base(activity)
        {
        }

        protected override int ClientResourceId()
        {
            return Resource.Layout.control_search;
        }

        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            // Runs first; the view lookups below go through View.
            base.Init(layout, attachToRoot);
            _containerResourceId = Resource.Id.PlaceSearch;
            _editSearch = View.FindViewById<EditText>(Resource.Id.Rides_sertch_EditText);

            _editSearch.SetTypeface(Typeface.SansSerif, TypefaceStyle.Italic);

            // Italic marks the empty, hint-only state, and the style switches back to italic
            // whenever the text is cleared.
            _editSearch.AfterTextChanged += (object sender, AfterTextChangedEventArgs args) =>
            {
                if (_editSearch.Text.Length == 0)
                {
                    _editSearch.SetTypeface(Typeface.SansSerif, TypefaceStyle.Italic);
                }
                else
                {
                    _editSearch.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
                }
            };
            _editSearch.KeyPress += (object sender, View.KeyEventArgs args) =>
            {
                if (args.KeyCode == Keycode.Enter)
                {
                    InputMethodManager imm = (InputMethodManager)_activity.GetSystemService(Context.InputMethodService);
                    // Hides the keyboard using the window token of whichever view currently has
                    // focus in the activity.
                    imm.HideSoftInputFromWindow(_activity.CurrentFocus.WindowToken, 0);
                }
                else if (args.KeyCode == Keycode.Back && args.Event.Action == KeyEventActions.Up)
                {
                    // Reacts on key-up only, so one Back press calls OnBack once rather than on
                    // both down and up.
                    _activity.OnBack(null);
                }
                else if (args.KeyCode == Keycode.Del)
                {
                    if (_editSearch.Text.Length == 0)
                    {
                        return;
                    }
                    else if (args.Event.Action == KeyEventActions.Up && args.Event.DisplayLabel == 0)
                    {
                        // Only key-up events with a DisplayLabel of 0 get here, so each press
                        // deletes once. The three cases below depend on SelectionStart and
                        // SelectionEnd.
                        try
                        {
                            int start = _editSearch.SelectionStart;
                            int end = _editSearch.SelectionEnd;

                            // Caret at the end: drop the last character, so "abcd" becomes "abc"
                            // and the caret moves to the new end.
                            if (start == _editSearch.Text.Length)
                            {
                                _editSearch.Text = _editSearch.Text.Substring(0, start - 1);
                                _editSearch.SetSelection(_editSearch.Text.Length);
                            }
                            else if (start == end)
                            {
                                // No selection: remove the character before the caret. For
                                // example, "abcd" with the caret at 2 gives "a" + "cd" = "acd" and
                                // the caret at 1. At position 0, first is empty and the text is
                                // unchanged.
                                String first = start == 0 ? string.Empty : _editSearch.Text.Substring(0, start - 1);
                                String second = end == _editSearch.Text.Length ? string.Empty : _editSearch.Text.Substring(end);

                                _editSearch.Text = first + second;
                                _editSearch.SetSelection(first.Length);
                            }
                            else
                            {
                                // Selection: remove the selected range. For example, "abcd" with 1
                                // to 3 selected gives "a" + "d" = "ad" and the caret at 1.
                                String first = start == 0 ? string.Empty : _editSearch.Text.Substring(0, start);
                                String second = end == _editSearch.Text.Length ? string.Empty : _editSearch.Text.Substring(end);

                                _editSearch.Text = first + second;
                                _editSearch.SetSelection(first.Length);
                            }
                        }
                        catch (System.Exception exc)
                        {
                            // Index errors from Substring are logged and that keystroke deletes
                            // nothing.
                            Logger.Logger.Default.Log("Remove search char", exc);
                        }
                    }
                }
            };

            _buttonSearch = View.FindViewById<ImageButton>(Resource.Id.Rides_sertch_ImageButton);

        }

        public void SetBodyHeight(double textHeight)
        {
            // textHeight is in dp and is converted to pixels for SetHeight.
            _editSearch.SetHeight(ConvertDpToPixels(textHeight));
        }

        public void SetText(string bodyHint, string bodyText)
        {
            _editSearch.Hint = bodyHint;
            _editSearch.Text = bodyText;
        }

        public void SetButton(ImageButton button)
        {
            // Each call adds another handler, so calling SetButton twice clicks the target twice
            // per touch; only touch-up triggers the click.
            _buttonSearch.Touch += (object o, View.TouchEventArgs e) =>
            {
                if (e.Event.Action == MotionEventActions.Up)
                {
                    button.PerformClick();
                }
            };
        }

        public string GetText()
        {
            return _editSearch.Text;
        }
    }
}
