/*
 * Adapts a list of UIMessages to the rows of a list view, one row per discussion, and supports
 * loading them page by page. GetView fills a message_item row with title, date, time, an icon and
 * a sender, ride or category line, then styles the row as unread or read and hides it when the
 * item's Show flag is false. ApplyFilterCategory and SetReadStatus only change item flags.
 * AddNextPage, AddToTop and SetReadStatusAndMoveToTop change the list and then call
 * NotifyDataSetChanged so the view redraws. AllElementsCount is the total number of elements,
 * passed in at construction, and GetHiddenElements compares it with the number loaded.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Briteria.BusinessLogic;
using Briteria.DataLogic;
using Briteria.Logger;
using Briteria.UserInterface.Pages;
using System;
using System.Collections.Generic;

namespace Briteria.UserInterface.UserControls
{
    public class UGen_Message : BaseAdapter<UIMessages>
    {
        /// <summary>
        /// Backing list, held by reference from the constructor argument; every method here changes
        /// it in place.
        /// </summary>
        List<UIMessages> items;
        Activity context;
        int ItemsPerPage;
        /// <summary>
        /// Number of pages appended so far, starting at 1 for the items given to the constructor;
        /// AddNextPage increments it and ActualPage reports it.
        /// </summary>
        int LoadedPage;
        /// <summary>
        /// Total count of elements, including those not loaded yet; AddToTop raises it by one so a
        /// new item is not counted as hidden.
        /// </summary>
        int AllElementsCount;


        public UGen_Message(Activity context, List<UIMessages> items, int allItemsCount) : base()
        {
            this.context = context;
            this.items = items;
            AllElementsCount = allItemsCount;
            LoadedPage = 1;

        }
        public override long GetItemId(int position)
        {
            return position;
        }
        public override UIMessages this[int position]
        {
            get { return items[position]; }
        }
        public override int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Counts the elements not loaded yet; for example, a total of 50 with 20 in items gives
        /// 30.
        /// </summary>
        public int GetHiddenElements()
        {
            return AllElementsCount - items.Count;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            UIMessages item = items[position];

            View view = convertView;
            // convertView is a recycled row from the list. Reusing it saves inflating a layout for
            // every position, which is why every styled property below is set on each branch.
            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.message_item, null);

            TextView title = view.FindViewById<TextView>(Resource.Id.Message_Title);
            TextView date = view.FindViewById<TextView>(Resource.Id.Message_Date);
            TextView time = view.FindViewById<TextView>(Resource.Id.Message_Time);
            TextView ride_category = view.FindViewById<TextView>(Resource.Id.Message_Ride_Category);

            title.Text = item.Object;
            // Takes the date part of the DateTime and keeps only the text before the first space
            // of its current-culture string, dropping the midnight time that ToString appends.
            date.Text = Convert.ToDateTime(item.DateTime).Date.ToString().Split(' ')[0];
            // TimeOfDay is a TimeSpan, so this prints hours, minutes and seconds such as 14:05:00,
            // plus fractional seconds when they are set.
            time.Text = Convert.ToDateTime(item.DateTime).TimeOfDay.ToString();


            // With neither a category nor a ride, the icon comes from the Image URI if there is
            // one, else from the raw image bytes, else a generic avatar, and the sender is shown
            // on the third line.
            if (item.Category == null && item.Ride == null)
            {
                if (!string.IsNullOrEmpty(item.Image))
                    view.FindViewById<ImageView>(Resource.Id.Message_Icon).SetImageURI(Android.Net.Uri.Parse(item.Image));
                else if (item.IBytesImg != null)
                    view.FindViewById<ImageView>(Resource.Id.Message_Icon).SetImageBitmap
                        (BitmapFactory.DecodeByteArray(item.IBytesImg, 0, item.IBytesImg.Length));
                else
                    view.FindViewById<ImageView>(Resource.Id.Message_Icon).SetImageResource(Resource.Drawable.avatar_generico);

                ride_category.Text = item.Sender;
            }
            else if (item.Ride != null)
            {
                // A ride takes precedence over a category when both are set, because this branch
                // checks only Ride.
                view.FindViewById<ImageView>(Resource.Id.Message_Icon).SetImageResource(Resource.Drawable.message_list_icon_ride);
                ride_category.Text = item.Ride;
            }
            else
            {
                // Category-only items show no icon; clearing it matters because a recycled row may
                // still hold an earlier image.
                view.FindViewById<ImageView>(Resource.Id.Message_Icon).SetImageDrawable(null);
                view.FindViewById<TextView>(Resource.Id.Message_Ride_Category).Text = item.Category;
            }

            // Both branches set every color and typeface, so a recycled row that was bold for an
            // unread item does not keep that style for a read one.
            if (item.AreThereAnyMsgNotRead)
            {
                title.SetTextColor(Color.Black);
                date.SetTextColor(Color.Black);
                time.SetTextColor(Color.Black);
                ride_category.SetTextColor(Color.OrangeRed);
                title.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
                date.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
                time.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
                ride_category.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);

            }
            else
            {
                title.SetTextColor(Color.DarkGray);
                date.SetTextColor(Color.DarkGray);
                time.SetTextColor(Color.DarkGray);
                ride_category.SetTextColor(Color.Orange);
                title.SetTypeface(null, Android.Graphics.TypefaceStyle.Normal);
                date.SetTypeface(null, Android.Graphics.TypefaceStyle.Normal);
                time.SetTypeface(null, Android.Graphics.TypefaceStyle.Normal);
                ride_category.SetTypeface(null, Android.Graphics.TypefaceStyle.Normal);
            }



            // Filtered-out items stay in items and in Count; Gone only collapses their row.
            if (item.Show)
                view.Visibility = ViewStates.Visible;
            else
                view.Visibility = ViewStates.Gone;

            return view;
        }

        /// <summary>
        /// Changes only the flag; nothing is redrawn until NotifyDataSetChanged runs.
        /// </summary>
        public void SetReadStatus(int index, bool AreThereAnyMessageNotRead)
        {
            items[index].AreThereAnyMsgNotRead = AreThereAnyMessageNotRead;
        }

        /// <summary>
        /// Marks each item visible when a selected subject, trimmed, equals its Category or its
        /// Ride; an empty selection hides every item. It does not notify the list, so a redraw has
        /// to be triggered afterwards.
        /// </summary>
        internal void ApplyFilterCategory(List<string> _SelectSubjects)
        {


            foreach (UIMessages item in items)
            {
                // The inner Exists does not use sub1, so the test amounts to: some subject matches
                // Category, or some subject matches Ride. For example, a selection of " Bikes "
                // shows an item whose Category is "Bikes".
                if (_SelectSubjects.Exists(sub1 => sub1.Trim().Equals(item.Category) || _SelectSubjects.Exists(sub2 => sub2.Trim().Equals(item.Ride))))
                {
                    item.Show = true;
                }
                else
                {
                    item.Show = false;
                }

            }
        }

        /// <summary>
        /// Appends after the loaded items, so existing rows keep their positions.
        /// </summary>
        public void AddNextPage(List<UIMessages> _items)
        {

            items.AddRange(_items);
            LoadedPage++;
            NotifyDataSetChanged();

        }

        /// <summary>
        /// The new item goes to position 0, and AllElementsCount grows with it so GetHiddenElements
        /// stays the same.
        /// </summary>
        public void AddToTop(UIMessages item)
        {
            items.Insert(0, item);
            AllElementsCount++;
            NotifyDataSetChanged();
        }

        internal int ActualPage()
        {
            return LoadedPage;
        }

        /// <summary>
        /// Matches by MessageId. If the discussion is already loaded, the existing object keeps its
        /// other fields, gets the new unread flag and moves to the top; otherwise the passed object
        /// is inserted at the top.
        /// </summary>
        internal void SetReadStatusAndMoveToTop(UIMessages discussion, bool AnyMessageNotRead)
        {
            if (items.Exists(UIM => UIM.MessageId == discussion.MessageId))
            {
                UIMessages messag_to_move = items.Find(UIM => UIM.MessageId == discussion.MessageId);
                messag_to_move.AreThereAnyMsgNotRead = AnyMessageNotRead;
                items.Remove(messag_to_move);
                items.Insert(0, messag_to_move);
                NotifyDataSetChanged();
            }
            else
            {
                items.Insert(0, discussion);
                NotifyDataSetChanged();
            }
        }
    }


}
