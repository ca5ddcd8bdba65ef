/*
 * Captures a handwritten signature with a typed name and saves it as a PNG in a folder named Opera
 * under the public Pictures directory. The save button requires the name to be filled in and the
 * pad not to be blank. Save then writes the image, stamps it through Globals.WriteTextOnImage with
 * the time, the name and the last known GPS coordinates, and records the file in Globals. OnBack
 * returns Result.Ok with the file path after a successful save and Result.Canceled otherwise.
 */
namespace Briteria.UserInterface.Pages;

using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Xamarin.Controls;
using AppResources=UserInterface.AppResources;
using Briteria.Common;
using Resource = Briteria.UserInterface.Resource;
using Briteria.UserInterface.Utils;
using Briteria.UserInterface.Datastore;
using Briteria.UserInterface.UserControls;

[Activity(Label = "Firma Digitale", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
class FirmaDigitale : UActivity
{
    private string _selectedStepTargetFile = string.Empty;
    /// <summary>
    /// Set only after Save completes without an exception; OnBack uses it to choose between Ok and
    /// Canceled.
    /// </summary>
    private bool _saveChanges;

    /// <summary>
    /// Supplies the TabBackground id, the same view OnCreate paints white.
    /// </summary>
    protected override int TopLayoutResourceId()
    {
        return Resource.Id.TabBackground;
    }

    /// <summary>
    /// PreviousPage falls back to the value this activity was started with. StepTargetFile is added
    /// only to Ok results.
    /// </summary>
    public override void OnBack(String previousPage = null)
    {
        var intent = new Intent();

        intent.PutExtra("ReturnedPage", "FirmaDigitale");
        intent.PutExtra("PreviousPage", previousPage ?? this.Intent.GetStringExtra("PreviousPage"));
        intent.PutExtra("Transition", 2);

        if (_saveChanges)
        {
            intent.PutExtra("StepTargetFile", _selectedStepTargetFile);
            SetResult(Result.Ok, intent);
        }
        else
        {
            SetResult(Result.Canceled, intent);
        }

        this.Finish();
    }

    /// <summary>
    /// Any exception is shown as a toast and leaves the activity open with _saveChanges unchanged,
    /// so a later cancel still reports Canceled.
    /// </summary>
    public void Save(Bitmap bitmap, string imageName, string targetDirectory, string nameUser)
    {
        try
        {

            // CreateNew throws if the file already exists, and the millisecond timestamp in the
            // name makes repeats unlikely. The PNG is written and closed before WriteTextOnImage
            // is given its path.
            using (var stream = new FileStream(System.IO.Path.Combine(targetDirectory, imageName + ".png"), FileMode.CreateNew))
            {
                // PNG is lossless, so Android ignores the quality value 70.
                bitmap.Compress(Bitmap.CompressFormat.Png, 70, stream);
                stream.Flush();
                stream.Close();
            }

            // Used only for its last known latitude and longitude strings, then disposed.
            GpsLocationManager gps = new GpsLocationManager(this);
            Globals.WriteTextOnImage(string.Format(AppResources.TextGeneric_write_on_image_date, DateTime.Now),
                string.Format(AppResources.TextGeneric_write_on_image_user, nameUser, ""), string.Format(AppResources.TextGeneric_write_on_image_latitude, gps.LastKnownLatitudeStr),
                string.Format(AppResources.TextGeneric_write_on_image_longitude, gps.LastKnownLongitudeStr), System.IO.Path.Combine(targetDirectory, imageName + ".png"), this, targetDirectory, AppSettings.CurrentPark.ParkIndex, true);
            gps.Dispose();

            Toast.MakeText(this, AppResources.Msg_FirmDigitale_signature_saved, ToastLength.Long).Show();

            Globals.IfSignatureExist = true;
            Globals.SignatureName = imageName + ".png";

            _selectedStepTargetFile = System.IO.Path.Combine(targetDirectory, imageName + ".png");
            _saveChanges = true;

            OnBack();
        }
        catch (Exception ex)
        {
            Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
        }
    }

    protected override void OnCreate(Bundle bundle)
    {

        ((UnhandledExceptionApplication)Application).CurrentActivity = this;
        base.OnCreate(bundle);

        this.SetContentView(Resource.Layout.FirmaDigitale);

        var signatureView = FindViewById<Xamarin.Controls.SignaturePadView>(Resource.Id.signatureView);

        FindViewById<View>(Resource.Id.TabBackground).SetBackgroundColor(Color.White);

        signatureView.Caption.Text = AppResources.FirmaDigitale_authorization_signature;
        signatureView.Caption.SetTypeface(Typeface.Serif, TypefaceStyle.BoldItalic);
        signatureView.Caption.SetTextSize(ComplexUnitType.Sp, 16);
        signatureView.SignaturePrompt.Text = "";
        signatureView.SignaturePrompt.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
        signatureView.SignaturePrompt.SetTextSize(ComplexUnitType.Sp, 32);
        signatureView.BackgroundColor = Color.Rgb(245, 222, 179);
        signatureView.StrokeColor = Color.Black;

        // 0x10 is 16 of 255, so the background image shows as a faint watermark.
        signatureView.BackgroundImageView.ImageAlpha = 0x10;
        signatureView.BackgroundImageView.SetAdjustViewBounds(true);
        // Constrain the layout of the watermark the early can scale it correctly
        RelativeLayout.LayoutParams bgLayout = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
        bgLayout.AddRule(LayoutRules.CenterInParent);
        // These margins are in pixels, not dp.
        bgLayout.SetMargins(20, 20, 20, 20);
        signatureView.BackgroundImageView.LayoutParameters = bgLayout;

        var captionText = signatureView.Caption;
        // Keeps the caption's side padding and sets the top padding to 1 pixel and the bottom to
        // 25 pixels.
        captionText.SetPadding(captionText.PaddingLeft, 1, captionText.PaddingRight, 25);

        var buttonMenuManager = new UGen_GroupButtons(this.ApplicationContext);

        buttonMenuManager.Init(FindViewById<Android.Widget.LinearLayout>(Resource.Id.signatureButtonsLayout),
            true); //layoutOrientation

        // Save and cancel are added in that order to a two-column button group.
        buttonMenuManager.SetNumberCols(2);

        EditText EditTextUserName = FindViewById<EditText>(Resource.Id.FirmaDigitale_UserName);
        EditTextUserName.Hint = AppResources.FirmaDigitale_insert_user_name_wmk;

        // SALVA FIRMA
        var saveToolButton = new Button(this);
        saveToolButton.Text = AppResources.ButtonGeneric_save;

        // Checks run in order: an empty name shows one alert, then a blank pad shows another. Only
        // when both pass is the image taken, with black strokes on white, and saved as Signature_
        // plus the time as yyyyMMdd-HHmmssfff (date, a hyphen, then hours, minutes, seconds and
        // milliseconds).
        saveToolButton.Click += delegate (object sender, EventArgs arg)
        {
            var nameUser = FindViewById<EditText>(Resource.Id.FirmaDigitale_UserName).Text;

            if (string.IsNullOrEmpty(nameUser))
            {
                ShowAlert(AppResources.Msg_FirmDigitale_insert_name);
            }
            else
            {
                if (signatureView.IsBlank)
                {
                    ShowAlert(AppResources.Msg_FirmDigitale_no_signature_saved);

                }
                else
                {
                    Bitmap bitmap = signatureView.GetImage(Color.Black, Color.White);
                    string targetDirectory = CreateDirectoryForPictures();
                    Save(bitmap, "Signature_"+ DateTime.Now.ToString("yyyyMMdd-HHmmssfff"), targetDirectory, nameUser);
                }


            }
        };

        buttonMenuManager.Set(saveToolButton);

        // ANNULLA FIRMA
        Button cancelToolButton = new Button(this);
        cancelToolButton.Text = AppResources.ButtonGeneric_cancel;
        // Leaves through OnBack, which reports Result.Canceled because no save has succeeded on
        // this page.
        cancelToolButton.Click += delegate (object sender, EventArgs arg)
        {
            OnBack();
        };

        buttonMenuManager.Set(cancelToolButton);
    }

    /// <summary>
    /// Returns the Opera folder path under the public Pictures directory and creates the folder
    /// when it is missing.
    /// </summary>
    private string CreateDirectoryForPictures()
    {
        string newPath = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath, "Opera");

        if (!System.IO.Directory.Exists(newPath))
        {
            System.IO.Directory.CreateDirectory(newPath);
        }

        return newPath;
    }

    private void ShowAlert(string message)
    {
        AlertDialog.Builder alert = new AlertDialog.Builder(this);
        alert.SetMessage(message);
        // The OK handler is empty, so the button only dismisses the alert.
        alert.SetNeutralButton(AppResources.ButtonGeneric_ok, delegate { });

        alert.Create().Show();
    }
}
