/*
 * Launch screen that gates startup. It closes itself unless it is the root of its task. On Android
 * 6.0 (API 23) and later it asks for any of seven runtime permissions that are still denied. It
 * then builds the TinyIoC container behind the XLabs resolver and either forwards straight to
 * Login or shows a landing screen with two buttons. The setup and routing steps appear in three
 * places: OnCreate with permissions already granted, OnCreate below API 23, and
 * OnRequestPermissionsResult once every request is granted, so keep the three copies in step. The
 * first flag is shared between the permission callback and OnCreate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using SQLite;
using Briteria.BusinessLogic;
using Briteria.Common;
using static Briteria.Common.App;
using Briteria.Storage;
using Briteria.UserInterface.Receivers;
using Briteria.UserInterface.Sync;
using Briteria.UserInterface.Utils;
using TinyIoC;
using Xamarin.Essentials;
using XLabs.Ioc;
using XLabs.Ioc.TinyIOC;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "0pera Industry", MainLauncher = true, Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    public class Main : UActivity
    {
        /// <summary>
        /// Set to true when the permission request is refused; while it is true, OnCreate finishes
        /// straight away.
        /// </summary>
        public Boolean first = false;

        protected override int TopLayoutResourceId()
        {
            return 0;
        }

        /// <summary>
        /// Back from the launch screen reports Canceled to any caller and closes the activity.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            SetResult(Result.Canceled);
            Finish();
        }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Closes this instance when it is launched into a task that already has activities
            // under it, or after permissions were refused, so the setup below runs only for the
            // task's root instance.
            if (!IsTaskRoot || first == true)
            {
                Finish();
                return;
            }

            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.main);

            // SdkInt 23 is Android 6.0, the first level with runtime permissions; older devices
            // skip to the same setup further down without asking.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
            {
                // Gathers only the permissions still denied, so the dialog lists just those; for
                // example, with the camera granted and the other six denied, the request carries
                // six entries.
                List<string> permissions = new List<string>();
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Denied)
                {
                    permissions.Add(Android.Manifest.Permission.ReadPhoneState);
                }
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Camera) == Android.Content.PM.Permission.Denied)
                {
                    permissions.Add(Android.Manifest.Permission.Camera);
                }
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) == Android.Content.PM.Permission.Denied)
                {
                    permissions.Add(Android.Manifest.Permission.AccessCoarseLocation);
                }
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Denied)
                {
                    permissions.Add(Android.Manifest.Permission.AccessFineLocation);
                }
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.RecordAudio) == Android.Content.PM.Permission.Denied)
                {
                    permissions.Add(Android.Manifest.Permission.RecordAudio);
                }
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) == Android.Content.PM.Permission.Denied)
                {
                    permissions.Add(Android.Manifest.Permission.ReadExternalStorage);
                }
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Denied)
                {
                    permissions.Add(Android.Manifest.Permission.WriteExternalStorage);
                }

                if (permissions.Count > 0)
                {
                    // Stops here; setup and routing resume in OnRequestPermissionsResult, which
                    // matches on the same request code.
                    ActivityCompat.RequestPermissions(this, permissions.ToArray(), (int)RequestCodes.RequestPermission);
                    return;
                }

                // Registers the services only while no resolver has been set, so recreating the
                // activity in the same process does not register everything again.
                if (!XLabs.Ioc.Resolver.IsSet) SetIoc(Android.App.Application.Context);

                // The landing screen is shown only when a first park configuration exists and its
                // LocalWebServiceUrl equals this exact string. With no configuration the
                // null-conditional yields null, which is not true, so the app goes straight to
                // Login and this activity finishes.
                if (Global.ParkConfigurations.FirstOrDefault()?.LocalWebServiceUrl.Equals("http://192.168.0.69:8089/DeviceService.asmx") != true)
                {
                    Intent intent = new Intent(this, typeof(Login));
                    StartActivity(intent);
                    Finish();
                }
                else
                {
                    // Styles the logo, the slogan label and both buttons in code, overriding
                    // whatever the layout sets.
                    FindViewById<ImageView>(Resource.Id.im).SetImageResource(Resource.Drawable.ic_logo_small);
                    FindViewById<TextView>(Resource.Id.OperaLabel).SetTextSize(Android.Util.ComplexUnitType.Dip, 22);
                    FindViewById<TextView>(Resource.Id.OperaLabel).SetTextColor(Color.Gray);
                    FindViewById<TextView>(Resource.Id.OperaLabel).Text = AppResources.Msg_Main_OperaSlogan;

                    var loginOffline = FindViewById<Button>(Resource.Id.BtnLoginOffline);
                    loginOffline.SetBackgroundResource(Resource.Drawable.bg_btn_selector);
                    loginOffline.SetTextSize(Android.Util.ComplexUnitType.Dip, 20);
                    loginOffline.SetTextColor(Color.White);
                    loginOffline.SetAllCaps(false);

                    var loginFreeTrial = FindViewById<Button>(Resource.Id.BtnFreeTrial);
                    loginFreeTrial.SetBackgroundResource(Resource.Drawable.bg_btn_selector);
                    loginFreeTrial.SetTextSize(Android.Util.ComplexUnitType.Dip, 17);
                    loginFreeTrial.SetTextColor(Color.White);
                    loginFreeTrial.SetAllCaps(false);
                    // Opens the free-trial page in whichever app handles a view intent for that
                    // URI.
                    loginFreeTrial.Click += (sender, e) =>
                    {
                        var uri = Android.Net.Uri.Parse("http://www.vendor-site.example/en/free-trial-eng");
                        var intent = new Intent(Intent.ActionView, uri);
                        this.StartActivity(intent);
                    };

                    // Unlike the direct route above, Main is not finished here, so it stays below
                    // Login in the back stack.
                    loginOffline.Click += (sender, e) =>
                    {
                        Intent intent = new Intent(this, typeof(Login));
                        StartActivityForResult(intent, 0);
                    };
                }
                return;
            }

            // Below API 23 permissions are granted at install time, so setup follows directly,
            // with the same routing as the branch above.
            if (!XLabs.Ioc.Resolver.IsSet) SetIoc(Android.App.Application.Context);

            if (Global.ParkConfigurations.FirstOrDefault()?.LocalWebServiceUrl.Equals("http://192.168.0.69:8089/DeviceService.asmx") != true)
            {
                Intent intent = new Intent(this, typeof(Login));
                StartActivity(intent);
                Finish();
            }
            else
            {
                FindViewById<ImageView>(Resource.Id.im).SetImageResource(Resource.Drawable.ic_logo_small);
                FindViewById<TextView>(Resource.Id.OperaLabel).SetTextSize(Android.Util.ComplexUnitType.Dip, 22);
                FindViewById<TextView>(Resource.Id.OperaLabel).SetTextColor(Color.Gray);
                FindViewById<TextView>(Resource.Id.OperaLabel).Text = AppResources.Msg_Main_OperaSlogan;

                var loginOffline = FindViewById<Button>(Resource.Id.BtnLoginOffline);
                loginOffline.SetBackgroundResource(Resource.Drawable.bg_btn_selector);
                loginOffline.SetTextSize(Android.Util.ComplexUnitType.Dip, 20);
                loginOffline.SetTextColor(Color.White);
                loginOffline.SetAllCaps(false);

                var loginFreeTrial = FindViewById<Button>(Resource.Id.BtnFreeTrial);
                loginFreeTrial.SetBackgroundResource(Resource.Drawable.bg_btn_selector);
                loginFreeTrial.SetTextSize(Android.Util.ComplexUnitType.Dip, 17);
                loginFreeTrial.SetTextColor(Color.White);
                loginFreeTrial.SetAllCaps(false);
                loginFreeTrial.Click += (sender, e) =>
                {
                    var uri = Android.Net.Uri.Parse("http://www.vendor-site.example/en/free-trial-eng");
                    var intent = new Intent(Intent.ActionView, uri);
                    this.StartActivity(intent);
                };

                loginOffline.Click += (sender, e) =>
                {
                    Intent intent = new Intent(this, typeof(Login));
                    StartActivityForResult(intent, 0);
                };
            }
            
        }

        /// <summary>
        /// Finishes the startup that OnCreate deferred while permissions were being requested.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode == (int)RequestCodes.RequestPermission)
            {
                // Any single denied entry counts as a refusal; granting six of the seven still
                // ends the app here.
                Boolean permRefuzed = false;

                foreach (var perm in grantResults)
                {
                    if (perm == Android.Content.PM.Permission.Denied)
                    {
                        permRefuzed = true;
                    }
                }

                // An empty grantResults array also lands in the refusal branch.
                if (grantResults.Length > 0 && !permRefuzed)
                {
                    if (!XLabs.Ioc.Resolver.IsSet) SetIoc(Android.App.Application.Context);

                    if (Global.ParkConfigurations.FirstOrDefault()?.LocalWebServiceUrl.Equals("http://192.168.0.69:8089/DeviceService.asmx") != true)
                    {
                        Intent intent = new Intent(this, typeof(Login));
                        StartActivity(intent);
                        Finish();
                    }
                    else
                    {
                        FindViewById<ImageView>(Resource.Id.im).SetImageResource(Resource.Drawable.ic_logo_small);
                        FindViewById<TextView>(Resource.Id.OperaLabel).SetTextSize(Android.Util.ComplexUnitType.Dip, 22);
                        FindViewById<TextView>(Resource.Id.OperaLabel).SetTextColor(Color.Gray);
                        FindViewById<TextView>(Resource.Id.OperaLabel).Text = AppResources.Msg_Main_OperaSlogan;

                        var loginOffline = FindViewById<Button>(Resource.Id.BtnLoginOffline);
                        loginOffline.SetBackgroundResource(Resource.Drawable.bg_btn_selector);
                        loginOffline.SetTextSize(Android.Util.ComplexUnitType.Dip, 20);
                        loginOffline.SetTextColor(Color.White);
                        loginOffline.SetAllCaps(false);

                        var loginFreeTrial = FindViewById<Button>(Resource.Id.BtnFreeTrial);
                        loginFreeTrial.SetBackgroundResource(Resource.Drawable.bg_btn_selector);
                        loginFreeTrial.SetTextSize(Android.Util.ComplexUnitType.Dip, 17);
                        loginFreeTrial.SetTextColor(Color.White);
                        loginFreeTrial.SetAllCaps(false);
                        loginFreeTrial.Click += (sender, e) =>
                        {
                            var uri = Android.Net.Uri.Parse("http://www.vendor-site.example/en/free-trial-eng");
                            var intent = new Intent(Intent.ActionView, uri);
                            this.StartActivity(intent);
                        };

                        loginOffline.Click += (sender, e) =>
                        {
                            Intent intent = new Intent(this, typeof(Login));
                            StartActivityForResult(intent, 0);
                        };
                    }
                    
                        
                }
                else
                {
                    // Marks the refusal and closes the launcher; a later launch creates a new
                    // instance, with the flag false, that runs the checks again.
                    first = true;
                    Finish();
                }
            }
        }

        /// <summary>
        /// Registers the shared services as ready-made instances in the current TinyIoC container,
        /// then hands the container to XLabs so that Resolver lookups reach it.
        /// </summary>
        private void SetIoc(Context context)
        {
            TinyIoCContainer tinyIoCContainer = TinyIoCContainer.Current;

            // RRGlobal is created first because its ConfigDataPath locates the service database
            // file passed to StorageManager.
            var rrGlobal = new RRGlobal(context);
            tinyIoCContainer.Register(rrGlobal);
            tinyIoCContainer.Register(new GpsLocationManager(context));

            // Storage
            tinyIoCContainer.Register(new StorageManager(Path.Combine(rrGlobal.ConfigDataPath, "ServiceDB.db")));

            // Broadcast 
            tinyIoCContainer.Register(new BroadcastManager());

            // SyncEngine Manager
            tinyIoCContainer.Register(new SyncEngine());

            // Inicialização
            DataManager.LogicUnityConfigurator.RegisterTypes(tinyIoCContainer);
            Briteria.BusinessLogic.LogicUnityConfigurator.RegisterTypes(tinyIoCContainer);

            // Setting the resolver last means Resolver.IsSet turns true only after every
            // registration above has run.
            Resolver.SetResolver(new TinyResolver(tinyIoCContainer));
        }
    }
}
