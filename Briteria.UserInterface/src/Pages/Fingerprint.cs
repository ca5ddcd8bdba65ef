/*
 * Stores or removes a username and password in SecureStorage under RM_USER and RM_PASS. Whether
 * RM_USER holds a value decides the button text and icon, both in Init at startup and after each
 * click. Linking first checks the typed credentials with IsAuth and stores both only on success;
 * unlinking removes both without a check. Pressing back opens the Login activity.
 */
namespace Briteria.UserInterface.Pages;

using Briteria.Common;
using Resource = Briteria.UserInterface.Resource;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using WebServiceBKGround;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Text.Format;
using System;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Android.Net.Wifi;

[Activity(Label = "")]
public class Fingerprint : Activity
{
    public const string RM_USER = "RM_USER";
    public const string RM_PASS = "RM_PASS";

    Button registerButton;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        SetContentView(Resource.Layout.Fingerprint_Activity);
        registerButton = FindViewById<Button>(Resource.Id.link_button);
        registerButton.Click += Link_But_Click;

        Init();
    }


    /// <summary>
    /// Blocks on the async read. SecureStorage gives null when the key has no value, so RM_USER
    /// alone decides the linked state.
    /// </summary>
    bool UserAlreadyRegistered()
    {
        return SecureStorage.GetAsync(RM_USER).Result != null;
    }

    private void Init()
    {
        FindViewById<TextView>(Resource.Id.TextViewUserName).Text = AppResources.Login_Username;
        FindViewById<TextView>(Resource.Id.TextViewPassword).Text = AppResources.Login_Password;
        FindViewById<TextView>(Resource.Id.TextViewTop).Text = AppResources.Fingerprint_top_text;
        FindViewById<TextView>(Resource.Id.TextViewBottom).Text = AppResources.Fingerprint_bottom_text;

        if (UserAlreadyRegistered())
        {
            registerButton.Text = AppResources.Fingerprint_UnLink;
            FindViewById<ImageView>(Resource.Id.icon).SetImageResource(Resource.Drawable.fingerprint_unlink);
        }
        else
        {
            registerButton.Text = AppResources.Link_Fingerprint;
            FindViewById<ImageView>(Resource.Id.icon).SetImageResource(Resource.Drawable.fingerprint_link);
        }
    }

    /// <summary>
    /// The state is read again on every click, so the same button toggles between linking and
    /// unlinking.
    /// </summary>
    async void Link_But_Click(object sender, EventArgs e)
    {
        EditText userName = FindViewById<EditText>(Resource.Id.username_field);
        EditText password = FindViewById<EditText>(Resource.Id.password_field);

        if (UserAlreadyRegistered() == false)
        {
            bool isAuth = await IsAuth((userName).Text, (password).Text);

            if (!isAuth)
            {
                ShowDialog(AppResources.Fingerprint_user_not_present_heading,
                    AppResources.Fingerprint_user_not_present);
                return;
            }

            // Reached only after IsAuth returned true, so both values are stored only for
            // credentials the server accepted at link time.
            await SecureStorage.SetAsync(RM_USER, userName.Text);
            await SecureStorage.SetAsync(RM_PASS, password.Text);

            Toast.MakeText(this, AppResources.Fingerprint_assigned_message + userName.Text, ToastLength.Short).Show();


            registerButton.Text = AppResources.Fingerprint_UnLink;
            FindViewById<ImageView>(Resource.Id.icon).SetImageResource(Resource.Drawable.fingerprint_unlink);
        }
        else
        {
            // Removal needs no server check, so the UI flips straight back to the link state.
            SecureStorage.Remove(RM_USER);
            SecureStorage.Remove(RM_PASS);

            registerButton.Text = AppResources.Fingerprint_Link;
            FindViewById<ImageView>(Resource.Id.icon).SetImageResource(Resource.Drawable.fingerprint_link);
        }
    }

    private void ShowDialog(string header, string message)
    {
        AlertDialog.Builder alertDiag = new AlertDialog.Builder(this);
        alertDiag.SetTitle(header);
        alertDiag.SetMessage(message);
        // Cancel is the dialog's only button and just disposes the builder.
        alertDiag.SetNegativeButton("Cancel", delegate { alertDiag.Dispose(); });
        alertDiag.Create().Show();
    }


    public override void OnBackPressed()
    {
        base.OnBackPressed();
        // After the default back handling, the Login activity is started with request code 0.
        StartActivityForResult(typeof(Login), 0);
    }

    /// <summary>
    /// Returns true only when a connection is present, the server connection setup succeeds and
    /// LoginAsync returns Success. Every other path, including any exception, returns false, and
    /// the wait dialog is hidden on each exit.
    /// </summary>
    async Task<bool> IsAuth(string username, string password)
    {
        try
        {
            PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.Msg_Generic_please_wait,
                false, null);

            WifiManager wifiManager = (WifiManager)GetSystemService(Context.WifiService);
            int ipAddress = wifiManager.ConnectionInfo.IpAddress;
            string ipFormatted = Formatter.FormatIpAddress(ipAddress);


            // The typed credentials become the current user in AppSettings before LoginAsync,
            // which is called without arguments.
            AppSettings.SetCurrentUser(0, username, password, -1, 0);

            var appState = App.Global;

            var isInternetAvailable = ConnectivityHelper.IsConnectionAvailable(this);

            // The server setup is attempted only when a connection is present.
            if (isInternetAvailable)
                isInternetAvailable = await ConnectivityHelper.CheckAndSetupServerConnectionAsync();


            if (isInternetAvailable)
            {
                var result = await ApiManager.LoginAsync();

                if (result == LoginResult.Success)
                {
                    PresentationManager.HideWaitDialog();
                    return true;
                }
            }


            PresentationManager.HideWaitDialog();
            return false;
        }

        catch (Exception)
        {
            PresentationManager.HideWaitDialog();
            return false;
        }
    }
}
