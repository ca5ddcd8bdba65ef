/*
 * Shows a portrait list of news items gathered from several RSS feeds, and opens the tapped item's
 * link in the Browser page. OnCreate reads the feed entries from RSSFeedFile.txt in the config
 * folder, creating the file with default entries when it is absent. It then shows a busy dialog
 * and starts LoadRSSFeedList. Each feed is fetched on a background task, and its items are
 * appended on the UI thread both to _RSSFeedList and to the nested FeedItemsListAdapter. Because
 * both lists grow in the same order, a clicked position indexes either one. OnBack returns a
 * canceled result that carries the previous page and a TopToBottom transition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using Briteria.BusinessLogic;
using Briteria.BusinessLogic.RepoManager;
using Briteria.DataBuffer;
using Briteria.DataLogic.RepoManager;
using Briteria.Resources.UserControls;
using Briteria.Utils;
using rides.UIEntities.Entities;
using System.IO;
using Briteria.UserInterface.Resources.Receivers;
using Briteria.UserInterface.Resources.pages;

namespace Briteria.Resources.Pages
{
    [Activity(Label = "Rss Feed Reader", Theme = "@style/Theme.NoTitle")]
    class RSSPage : UActivity
    {
        /// <summary>
        /// Every loaded item, in arrival order. OnListViewItemClick indexes this list by ListView
        /// position, so it must receive the same items in the same order as the adapter's own list.
        /// </summary>
        List<RSSFeedItemForUI> _RSSFeedList;
        ListView _RSSFeedFound;
        /// <summary>
        /// Created in OnCreate before any feed task starts, because the feed continuations append
        /// to it.
        /// </summary>
        FeedItemsListAdapter _FeedItemsListAdapter;

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.PagesTopLayout_RSSPage;
        }

        /// <summary>
        /// Closes the page with a canceled result. The caller reads PreviousPage to decide whether
        /// to keep unwinding, and Translation to choose its animation. With no argument, the
        /// PreviousPage value this page was started with is passed back.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            Intent data = new Intent();
            if (previousPage != null)
                data.PutExtra("PreviousPage", previousPage);
            else
                data.PutExtra("PreviousPage", this.Intent.GetStringExtra("PreviousPage"));

            data.PutExtra("Translation", "TopToBottom");
            SetResult(Result.Canceled, data);
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Rebinds the shared receiver to this activity on every resume, then refreshes the
            // network status display.
            Receivers.BR.updateReceiverContext(this);
            refreshNetworkStatus();
        }

        protected override async void OnCreate(Bundle bundle)
        {
            ((Briteria.UserInterface.Resources.pages.UnhandledExceptionApplication)this.Application).CurrentActivity = this;
            base.OnCreate(bundle);

            // Set our view from the "RSSPage" layout resource
            SetContentView(Resource.Layout.PageRSSPage);

            // Get the pages path.
            Init(Intent.GetStringArrayListExtra("RSSPagePath").ToList());

            this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            _RSSFeedFound = FindViewById<ListView>(Resource.Id.RSSPage_Feed);

            List<string> feedFileURLList = new List<string>();
            // The file holds one feed per line in the form url;tag, where the tag is optional.
            string RSSFileName = Path.Combine(RRConstants.ConfigFolderPath, "RSSFeedFile.txt");

            if (File.Exists(RSSFileName))
                feedFileURLList = File.ReadLines(RSSFileName).ToList();
            else
            {
                // With no file yet, three default feeds are seeded and written out, so that later
                // launches read the file instead.
                feedFileURLList.Add("http://themeparkpost.com/feed;TP");
                feedFileURLList.Add("http://feeds.feedburner.com/ParkWorld;ParkW");
                feedFileURLList.Add("http://disneylandnews.com/categories/disneyland-park/feed/ ;Disney");
                File.WriteAllLines(RSSFileName, feedFileURLList);
            }

            if (feedFileURLList != null)
            {
                // The adapter and click handler are attached before loading starts, so that items
                // appear as each feed finishes.
                _FeedItemsListAdapter = new FeedItemsListAdapter(this);
                _RSSFeedFound.Adapter = _FeedItemsListAdapter;
                _RSSFeedFound.ItemClick += OnListViewItemClick;

                // The first feed continuation to run hides this dialog, whether its feed succeeded
                // or failed.
                PresentationManager.ShowMessageDialog(this,
                            "Busy",
                            "Please wait to download amusement news...", false);
                // LoadRSSFeedList returns once every download has been started; the results arrive
                // later through its continuations.
                await LoadRSSFeedList(feedFileURLList);
            }
        }

        private async Task<bool> LoadRSSFeedList(List<string> RSSFeedURLList)
        {
            // Starts empty, as does the adapter created just before in OnCreate, so both lists
            // begin at position zero.
            _RSSFeedList = new List<RSSFeedItemForUI>();

            foreach (string RSSFeeURL in RSSFeedURLList)
            {
                // Each feed is downloaded on its own task, so one slow feed does not hold up the
                // others. Batches are merged in whatever order the tasks finish.
                Task.Factory.StartNew<List<RSSFeedItemForUI>>
                                (() =>
                                {
                                    // An entry without ';' is passed whole as the URL. Otherwise
                                    // the text before the first ';' is the URL and the text after
                                    // the last ';' is the tag, so "url;TP" gives url and TP.
                                    if (!RSSFeeURL.Contains<char>(';'))
                                        return RSSFeedRepository.GetRSSFeedItems(RSSFeeURL.Split(';').First());
                                    else
                                        return RSSFeedRepository.GetRSSFeedItems(RSSFeeURL.Split(';').First(), RSSFeeURL.Split(';').Last());
                                }).ContinueWith((antecedent) =>
                                {
                                    // Runs on the UI thread because of
                                    // FromCurrentSynchronizationContext, which the dialog, adapter
                                    // and Toast calls require.
                                    try
                                    {
                                        PresentationManager.HideMessageDialog();

                                        // Reading Result on a faulted task throws
                                        // AggregateException. A failed feed therefore skips both
                                        // AddRange calls and shows its inner error instead, which
                                        // keeps the two lists aligned.
                                        _RSSFeedList.AddRange(antecedent.Result);
                                        _FeedItemsListAdapter.AddRange(antecedent.Result);
                                    }
                                    catch (AggregateException e)
                                    {
                                        Toast.MakeText(this, e.InnerException.Message, ToastLength.Short).Show();
                                    }
                                }, TaskScheduler.FromCurrentSynchronizationContext());
            }

            return true;
        }

        
        /// <summary>
        /// Opens the tapped item in the Browser page. The position is valid for _RSSFeedList
        /// because both lists received every batch together.
        /// </summary>
        protected void OnListViewItemClick(object sender,
                                           AdapterView.ItemClickEventArgs e)
        {
            RSSFeedItemForUI RSS_Selected = _RSSFeedList[e.Position];

            Intent intent = new Intent(this, typeof(Browser));
            List<string> listArgument = new List<string>();
            listArgument.Add("Browser");
            intent.PutStringArrayListExtra("BrowserPath", listArgument);
            intent.PutExtra("BrowserURL", RSS_Selected.Link);
            StartActivityForResult(intent, 0);
        }

        /// <summary>
        /// Supplies rows to the feed ListView from its own list of items. AddRange appends a batch
        /// and redraws through NotifyDataSetChanged.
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
                NotifyDataSetChanged();
            }

            /// <summary>
            /// Items have no stable ids, so the position also serves as the id.
            /// </summary>
            public override long GetItemId(int position)
            {
                return position;
            }

            /// <summary>
            /// Returns the item's link string, converted to a Java object.
            /// </summary>
            public override Java.Lang.Object GetItem(int position)
            {
                return _RSSFeedsList[position].Link;
            }

            public override int Count
            {
                get { return _RSSFeedsList.Count; }
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view;
                RSSFeedItemForUI feedItem = _RSSFeedsList[position];

                // Reuses the recycled row when the ListView offers one; otherwise it inflates a
                // new row from UGenLVRSSFeedItem.
                if (convertView == null)
                    view = (LayoutInflater.From(_Context)).Inflate(Resource.Layout.UGenLVRSSFeedItem, parent, false);
                else
                    view = convertView;

                // Titles of up to 50 characters are shown whole. A longer title shows its first 50
                // characters plus "...", so a 60-character title becomes 53 characters.
                view.FindViewById<TextView>(Resource.Id.RSSFeedLVItem_Title).Text = feedItem.Title.Length < 51 ? feedItem.Title : feedItem.Title.Substring(0, 50) + "...";
                view.FindViewById<TextView>(Resource.Id.RSSFeedLVItem_Creator).Text = feedItem.Creator;
                // Day-first date with 24-hour time.
                view.FindViewById<TextView>(Resource.Id.RSSFeedLVItem_Date).Text = feedItem.PubDate.ToString("dd/MM/yyyy HH:mm");

                // Both branches set visibility explicitly, because a recycled row may still show
                // the other state.
                if (_RSSFeedsList[position].Contraction != null)
                {
                    // At most six characters of the tag are shown: "Disney" fits exactly, and a
                    // longer tag is cut after its sixth character. The RSS icon is hidden in the
                    // tag's place.
                    view.FindViewById<TextView>(Resource.Id.RSSFeedLVItem_Contraction).Text = _RSSFeedsList[position].Contraction.Substring(0, Math.Min(6, _RSSFeedsList[position].Contraction.Length));
                    view.FindViewById<TextView>(Resource.Id.RSSFeedLVItem_Contraction).Visibility = ViewStates.Visible;
                    view.FindViewById<ImageView>(Resource.Id.RSSFeedLVItem_RssImage).Visibility = ViewStates.Gone;
                }
                else
                {
                    view.FindViewById<TextView>(Resource.Id.RSSFeedLVItem_Contraction).Visibility = ViewStates.Gone;
                    view.FindViewById<ImageView>(Resource.Id.RSSFeedLVItem_RssImage).Visibility = ViewStates.Visible;
                }

                return view;
            }
        }

        /// <summary>
        /// Reacts only to IsBusy changes. It shows the download dialog while a UILockManager sender
        /// is busy and hides it in every other case. It then shows any non-empty ErrorMessage as a
        /// long toast, whatever the busy state.
        /// </summary>
        public override void Activity_OnBusy(Object sender,
                    PropertyChangedEventArgs args)
        {
            UILockManager busyStub = null;
            if (args.PropertyName == Common.GetPropertyName(() => busyStub.IsBusy))
            {
                UILockManager busyOwner = sender as UILockManager;

                if (busyOwner != null && busyOwner.IsBusy)
                {
                    PresentationManager.ShowMessageDialog(this,
                                "Busy",
                                "Please wait to download amusement news...", false);
                }
                else
                {
                    PresentationManager.HideMessageDialog();
                }

                if (busyOwner != null)
                {
                    string error = busyOwner.ErrorMessage;
                    if (!String.IsNullOrEmpty(error))
                    {
                        Toast.MakeText(this, error, ToastLength.Long).Show();
                    }
                }
            }
        }
    }
}
