using System.Linq;
using Android.App;
using Android.OS;
using Android.Webkit;

namespace Briteria.UserInterface.Pages
{
    // In-app browser screen MainMenu (video tutorial), RSSPage and FileManager.OpenHTML start (extras BrowserPath,
    // BrowserURL): the page's title and a WebView that loads the URL.
    [Activity(Label = "Browser", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class Browser : UActivity
    {
        protected override int TopLayoutResourceId() => Resource.Id.BrowserTopLayout;

        public override void OnBack(string previousPage = null)
        {
            Finish();
        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Browser);
            // BrowserPath may be absent. The null-conditional then passes null to Init instead of
            // throwing.
            Init(Intent.GetStringArrayListExtra("BrowserPath")?.ToList());
            // The page shows whatever BrowserURL holds; no check is made here.
            FindViewById<WebView>(Resource.Id.BrowserWebView).LoadUrl(Intent.GetStringExtra("BrowserURL"));
        }
    }
}
