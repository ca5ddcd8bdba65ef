using Android.App;

namespace Briteria.UserInterface.Pages
{
    // In-app browser screen the RSS page starts (extras BrowserPath, BrowserURL); missing from the first commit.
    [Activity(Label = "Browser", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class Browser : Activity
    {
    }
}
