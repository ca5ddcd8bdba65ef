/*
 * Defines Boubble, a plain record for one chat-style message, and UGen_BoubbleMessage, a list
 * adapter that renders those records. The adapter keeps its own List, which add appends to and
 * addTop prepends to. On each GetView it inflates one of two layouts depending on whether the
 * message is the user's own. Unread messages are drawn in bold.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Briteria.UserInterface.UserControls
{
    public class Boubble
    {
        public bool me; // Is mine
        public string message; // Holds the message
        public string imagepath; // Holds the image path
        public string sender; // Holds the sender
        public string date; // Holds the Date and Time
        public bool read; //Whether read or not

        public Boubble()
        {
        }

        /// <summary>
        /// A null _read counts as unread: setBoubble(..., null) leaves read false just as false
        /// does, and only true marks the message read.
        /// </summary>
        public void setBoubble(bool _me, string _message, string _imagePath, string _sender, string _date, bool? _read)
        {
            me = _me;
            message = _message;
            imagepath = _imagePath;
            sender = _sender;
            date = _date;
            read = (_read != null && _read.Value);
        }
    }

    public class UGen_BoubbleMessage : BaseAdapter<Boubble>
    {
        /// <summary>
        /// Appends without NotifyDataSetChanged, so the list view shows the new item only after a
        /// later notify, for instance from the list overload of add.
        /// </summary>
        public void add(Boubble bb)
        {
            Messages.Add(bb);
        }

        private List<Boubble> Messages = new List<Boubble>();
        private LinearLayout wrapper;
        private Context _Context;
        private int totalMessages;

        /// <summary>
        /// Copies items into a fresh list, so later adds or removes on the caller's list do not
        /// reach the adapter; the Boubble objects themselves are shared.
        /// </summary>
        public UGen_BoubbleMessage(Context ctx, List<Boubble> items, int _totalMessages)
        {
            _Context = ctx;
            Messages = new List<Boubble>();
            Messages.AddRange(items);
            totalMessages = _totalMessages;
        }

        public override int Count => Messages.Count();

        public Boubble getItem(int index)
        {
            return Messages[index];
        }

        /// <summary>
        /// convertView is not reused: each call inflates a new row, using the first layout for the
        /// user's own messages and the second for the others, then looks up the ids that belong to
        /// that layout.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View v = convertView;
            Boubble b = getItem(position);
            v = ((LayoutInflater) _Context.GetSystemService(Context.LayoutInflaterService)).Inflate(
                b.me
                    ? Resource.Layout.UI_InfoFromServerAndroidFirst
                    : Resource.Layout.UI_InfoFromServerAndroidSecond, parent, false);

            TextView msgTxt1 = null, TimeTxt = null, userTxt = null;
            ImageView imageView = null;
            if (b.me)
            {
                msgTxt1 = (TextView) v.FindViewById(Resource.Id.chat_receivedFromServer_second_textview3);
                TimeTxt = (TextView) v.FindViewById(Resource.Id.chat_receivedFromServer_second_textview2);
                userTxt = (TextView) v.FindViewById(Resource.Id.chat_receivedFromServer_second_textview4);
                imageView = (ImageView) v.FindViewById(Resource.Id.chat_receivedFromServer_image);
            }
            else
            {
                msgTxt1 = (TextView) v.FindViewById(Resource.Id.chat_receivedFromServer_first_textview3);
                TimeTxt = (TextView) v.FindViewById(Resource.Id.chat_receivedFromServer_first_textview2);
                userTxt = (TextView) v.FindViewById(Resource.Id.chat_receivedFromServer_first_textview4);
                imageView =
                    (ImageView) v.FindViewById(Resource.Id.chat_receivedFromServer_first_chat_receivedFromServer);
            }

            // Each field is null-checked, so a layout lacking one of these views just skips that
            // field.
            if (TimeTxt != null)
                TimeTxt.SetText((b.date), TextView.BufferType.Normal);

            if (msgTxt1 != null)
                msgTxt1.SetText(b.message, TextView.BufferType.Normal);

            if (imageView != null)
            {
                // A null or empty path falls back to the login_logoTranslucido drawable; otherwise
                // the path is parsed as an Android Uri.
                if (!string.IsNullOrEmpty(b.imagepath))
                    imageView.SetImageURI(Uri.Parse(b.imagepath));
                else
                    imageView.SetImageResource(Resource.Drawable.login_logoTranslucido);
            }

            if (userTxt != null)
                userTxt.SetText(b.sender, TextView.BufferType.Normal);

            // Unread rows get bold message, time and sender text and read rows get normal text;
            // the message colour is black in both cases.
            if (b.read == false && msgTxt1 != null)
            {
                msgTxt1.SetTypeface(null, TypefaceStyle.Bold);
                TimeTxt.SetTypeface(null, TypefaceStyle.Bold);
                userTxt.SetTypeface(null, TypefaceStyle.Bold);
                msgTxt1.SetTextColor(Color.Black);
            }
            else
            {
                msgTxt1.SetTypeface(null, TypefaceStyle.Normal);
                TimeTxt.SetTypeface(null, TypefaceStyle.Normal);
                userTxt.SetTypeface(null, TypefaceStyle.Normal);
                msgTxt1.SetTextColor(Color.Black);
            }

            return v;
        }

        /// <summary>
        /// Decodes the whole array, from offset 0 to its length, as an encoded image through
        /// BitmapFactory.
        /// </summary>
        public Bitmap decodeToBitmap(byte[] decodedByte)
        {
            return BitmapFactory.DecodeByteArray(decodedByte, 0, decodedByte.Length);
        }

        public override Boubble this[int position] => Messages[position];

        /// <summary>
        /// Every row reports id 1, so the adapter offers no distinct per-message ids.
        /// </summary>
        public override long GetItemId(int position)
        {
            return 1;
        }

        /// <summary>
        /// Appends the batch to the end in its given order, then refreshes the list view.
        /// </summary>
        internal void add(List<Boubble> msges)
        {
            if (Messages != null)
                Messages.AddRange(msges);
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Inserts the whole batch at index 0 in its given order: with [c, d] present, addTop([a,
        /// b]) yields [a, b, c, d].
        /// </summary>
        internal void addTop(List<Boubble> msges)
        {
            if (Messages != null)
                Messages.InsertRange(0, msges);
            NotifyDataSetChanged();
        }
    }
}
