/*
 * Shows a list of news items gathered from several RSS feeds, and opens a tapped item's link in
 * the Browser activity. OnCreate reads the feed entries from a text file in the config folder, one
 * per line. If the file is missing, it writes a default list first. LoadRSSFeedList fetches each
 * feed on a background task. As each fetch finishes, its items are appended on the UI thread to
 * the nested FeedItemsListAdapter. The adapter's list is the one store behind both the ListView
 * and the click handler, which looks items up by position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briteria.BusinessLogic;
using static Briteria.BusinessLogic.RepoManager;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface.UserControls;

namespace Briteria.UserInterface.Pages
{
	[Activity (Label = "Rss Feed Reader", Theme = "@style/Theme.NoTitle")]
	class RSSPage : UActivity
	{
        /// <summary>
        /// Backs the ListView with an append-only list of feed items. Items are never removed, so a
        /// position stays stable once added and is used directly as the item id.
        /// </summary>
        public class FeedItemsListAdapter : BaseAdapter
        {
            protected Context _Context;
            protected List<RSSFeedItemForUI> _RSSFeedsList = new List<RSSFeedItemForUI>();
            public FeedItemsListAdapter(Context context)
            {
                _Context = context;
                _RSSFeedsList = new List<RSSFeedItemForUI>();
            }

            public void AddRange(List<RSSFeedItemForUI> feedItemsList)
            {
                _RSSFeedsList.AddRange(feedItemsList);
                // Tells the ListView to query Count and GetView again; without it, newly appended
                // items would not be drawn.
                NotifyDataSetChanged();
            }

            public RSSFeedItemForUI GetFeedItem(int position)
            {
                return _RSSFeedsList[position];
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override Java.Lang.Object GetItem(int position)
            {
                // Returns only the item's link, converted to a Java object, not the item itself;
                // callers that need the full item use GetFeedItem.
                return _RSSFeedsList[position].Link;
            }

            public override int Count
            {
                get {
                    return _RSSFeedsList.Count;
                }
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view;
                RSSFeedItemForUI rssFeedItem = _RSSFeedsList[position];

                // Reuses the recycled row when Android supplies one. Every field below is
                // rewritten, so no text or visibility from the previous item carries over into the
                // reused row.
                if (convertView == null)
                {
                    view = ((LayoutInflater)_Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.RSS_FeedItem, parent, false);
                }
                else
                {
                    view = convertView;
                }

                TextView labelTitle = view.FindViewById<TextView>(Resource.Id.rssFeedItemTitle);
                // Titles of 51 or more characters are cut to the first 50 plus "...", so a
                // 60-character title shows as 53 characters; shorter titles are shown whole.
                labelTitle.Text = rssFeedItem.Title.Length < 51 ? rssFeedItem.Title : rssFeedItem.Title.Substring(0, 50) + "...";

                TextView labelCreator = view.FindViewById<TextView>(Resource.Id.rssFeedItemCreator);
                labelCreator.Text = rssFeedItem.Creator;

                TextView labelPubDate = view.FindViewById<TextView>(Resource.Id.rssFeedItemPubDate);
                // Shows the publication time day first, in 24-hour form.
                labelPubDate.Text = rssFeedItem.PubDate.ToString("dd/MM/yyyy HH:mm");

                // A feed abbreviation replaces the icon and is cut to at most 6 characters, so
                // "ABCDEFGH" shows as "ABCDEF" while "AB" stays whole. Items from entries without
                // an abbreviation show the icon instead.
                if (_RSSFeedsList[position].Contraction != null)
                {
                    view.FindViewById<TextView>(Resource.Id.feedAbbreviation).Text = _RSSFeedsList[position].Contraction.Substring(0, Math.Min(6, _RSSFeedsList[position].Contraction.Length));
                    view.FindViewById<TextView>(Resource.Id.feedAbbreviation).Visibility = ViewStates.Visible;
                    view.FindViewById<ImageView>(Resource.Id.feedIcon).Visibility = ViewStates.Gone;
                }
                else
                {
                    view.FindViewById<TextView>(Resource.Id.feedAbbreviation).Visibility = ViewStates.Gone;
                    view.FindViewById<ImageView>(Resource.Id.feedIcon).Visibility = ViewStates.Visible;
                }

                return view;
            }
        }

        /// <summary>
        /// Holds the items from whichever feed fetch finished last; the adapter keeps the
        /// accumulated list that is on screen.
        /// </summary>
        private List<RSSFeedItemForUI> _RSSFeedList;
        private ListView _RSSFeedFound;
        private FeedItemsListAdapter _FeedItemsListAdapter;

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.outerLayout;
        }

        /// <summary>
        /// Returns to the caller with a Canceled result. The result carries the page to go back to
        /// (the one given, or else the one this activity was started with) and a left-to-right
        /// transition.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            Intent prevIntent = new Intent();
            if (previousPage != null)
            {
                prevIntent.PutExtra("PreviousPage", previousPage);
            }
            else
            {
                prevIntent.PutExtra("PreviousPage", this.Intent.GetStringExtra("PreviousPage"));
            }

            prevIntent.PutExtra("Transition", (int)Common.RRConstants.Transition.LeftToRight);
            SetResult(Result.Canceled, prevIntent);
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Points broadcast handling at this activity each time it comes to the foreground,
            // then refreshes the network status display.
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }

        protected override async void OnCreate(Bundle bundle)
        {

            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.RSSFeedReader);
            // Expects the starting activity to have set the "RSSPagePath" extra; ToList is called
            // on it directly.
            Init(Intent.GetStringArrayListExtra("RSSPagePath").ToList());

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = ScreenOrientation.Portrait;

            _RSSFeedFound = FindViewById<ListView>(Resource.Id.RSSFeedFound);

            //Get RSS Feed list
            List<string> feedList = new List<string>();
            // Each line is one entry: either a URL alone, or URL;abbreviation, where the part
            // after the semicolon is the abbreviation shown in place of the icon.
            string filename = Path.Combine(Briteria.Common.App.Global.ConfigDataPath, "RSSFeedFile.txt");
            if (File.Exists(filename))
            {
                feedList = File.ReadLines(filename).ToList();
            }
            else
            {
                feedList.Add("http://themeparkpost.com/feed;TP");
                feedList.Add("http://feeds.feedburner.com/ParkWorld;ParkW");
                feedList.Add("http://disneylandnews.com/categories/disneyland-park/feed/ ;Disney");
                // The default entries are written to the file, so later launches read them from
                // there.
                File.WriteAllLines(filename, feedList);
            }

            if (feedList != null)
            {
                // The adapter and click handler are attached before loading, so items appear as
                // each feed arrives.
                _FeedItemsListAdapter = new FeedItemsListAdapter(this);
                _RSSFeedFound.Adapter = _FeedItemsListAdapter;
                _RSSFeedFound.ItemClick += OnListViewItemClick;
                PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, "Please wait to download amusement news...", false, null);
                await LoadRSSFeedList(feedList);
            }
        }

        /// <summary>
        /// Starts one background fetch per entry and returns true straight after scheduling them,
        /// without waiting for them; results arrive later through the continuations.
        /// </summary>
        private async Task<bool> LoadRSSFeedList(List<string> RSSFeedURLList)
        {
            _RSSFeedList = new List<RSSFeedItemForUI>();
            foreach (string RSSFeeURL in RSSFeedURLList)
            {
                Task.Factory.StartNew <List<RSSFeedItemForUI>>(() => {
                    // An entry containing a semicolon is split into a URL (first part) and an
                    // abbreviation (last part), so "u;AB" fetches u tagged "AB". Without a
                    // semicolon, the whole entry is the URL and the abbreviation is null.
                    return RSSFeeURL.Contains(';') ? RSSFeedRepository.GetRSSFeedItems(RSSFeeURL.Split(';').First(), RSSFeeURL.Split(';').Last()) : RSSFeedRepository.GetRSSFeedItems(RSSFeeURL.Split(';').First(), null);
                }).ContinueWith(antecedent => {
                    try
                    {
                        // Runs on the UI thread because of the scheduler passed below, which makes
                        // it allowed to touch the dialog and adapter here. Whichever feed finishes
                        // first hides the dialog, whether its fetch succeeded or failed.
                        PresentationManager.HideWaitDialog();
                        // Result rethrows a failed fetch as an AggregateException, which the catch
                        // turns into a short toast while the other feeds keep loading. Feeds are
                        // appended in the order they complete, not in file order.
                        _RSSFeedList = antecedent.Result;

                        _FeedItemsListAdapter.AddRange(_RSSFeedList);

                    }
                    catch (AggregateException a)
                    {
                        Toast.MakeText(this, a.InnerException.Message, ToastLength.Short).Show();
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            return true;
        }

        protected void OnListViewItemClick(object sender, ListView.ItemClickEventArgs e)
        {
            // Looks up the tapped item by position and passes its link to the Browser activity,
            // along with a one-step navigation path.
            RSSFeedItemForUI rssFeedItem = _FeedItemsListAdapter.GetFeedItem(e.Position);
            Intent intent = new Intent(this, typeof(Browser));
            var browserPath = new List<string>();
            browserPath.Add("Browser");
            intent.PutStringArrayListExtra("BrowserPath", browserPath);
            intent.PutExtra("BrowserURL", rssFeedItem.Link);
            StartActivityForResult(intent, 0);
        }

        /// <summary>
        /// Follows the busy state of the UILockManager that raised the change: it shows the wait
        /// dialog while busy and hides it otherwise, then shows any error message as a long toast.
        /// Changes to other properties are ignored.
        /// </summary>
        public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == Briteria.DataBuffer.Common.GetPropertyName(() => ((UILockManager)sender).IsBusy))
            {
                UILockManager lm = sender as UILockManager;
                if (lm != null && lm.IsBusy)
                {
                    PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, "Please wait to download amusement news...", false, null);
                }
                else
                {
                    PresentationManager.HideWaitDialog();
                }
                if (lm != null)
                {
                    string error = lm.ErrorMessage;
                    if (!String.IsNullOrEmpty(error))
                        Toast.MakeText(this, error, ToastLength.Long).Show();
                }
            }
        }
    }
}
