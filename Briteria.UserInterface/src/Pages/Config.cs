using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Briteria.UserInterface.UserControls;
using Briteria.Utils;
using String = System.String;

namespace Briteria.UserInterface.Pages
{
    /// <summary>
    /// Edits the local and remote service hosts and the compression flag. They are written to
    /// Config.xml and to a Config5.xml copy in the Downloads folder.
    /// </summary>
    [Activity(Label = "Config", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class Config : UActivity
    {
        public bool flag = false;

        protected override int TopLayoutResourceId()
        {
            return 0;
        }

        public override void OnBack(string previousPage)
        {
            return;
        }

       /// <summary>
       /// Back only leaves this screen when flag is true; otherwise it is ignored.
       /// </summary>
       public override void OnBackPressed()
        {
            if (flag)
            {
                base.OnBackPressed();
            }
            else if (flag == false)
            {
                return;
            }
        }


        private List<string> GetRemoteAndLocalUrl(string path)
        {
            List<string> list = new List<string>();
            XElement xDoc = XDocument.Load(path).Root.Element("appSettings");
            // ToDictionary throws on a duplicate key or an add element without a key attribute.
            Dictionary<string, string> dict = xDoc.Elements("add").ToDictionary(a => (string)a.Attribute("key"),
            a => (string)a.Attribute("value"));

            // A missing key yields the default pair, so the value is null.
            string localWebServiceURL = dict.FirstOrDefault(x => x.Key == "LocalWebServiceUrl0").Value;
            string remoteWebServiceURL = dict.FirstOrDefault(x => x.Key == "RemoteWebServiceUrl0").Value;
            list.Add(localWebServiceURL);
            list.Add(remoteWebServiceURL);
            return list;
        }

        private string GetCompressValue(string path)
        {
            XElement xDoc = XDocument.Load(path).Root.Element("appSettings");
            Dictionary<string, string> dict = xDoc.Elements("add").ToDictionary(a => (string)a.Attribute("key"),
            a => (string)a.Attribute("value"));

            // Null when Compress0 is absent. OnCreate treats anything but the exact text "True" as
            // off.
            string compressValue = dict.FirstOrDefault(x => x.Key == "Compress0").Value;

            return compressValue;
        }
        protected async override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;

            base.OnCreate(bundle);
           SetContentView(Resource.Layout.activityConfigLayout);
            Init(null);

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = ScreenOrientation.Portrait;

            // The fields get a default host when the layout leaves them empty.
            if (string.IsNullOrEmpty(FindViewById<TextView>(Resource.Id.editSainoEditText).Text))
            {
                FindViewById<TextView>(Resource.Id.editSainoEditText).Text = "203.0.113.10/";
            }
            if (string.IsNullOrEmpty(FindViewById<TextView>(Resource.Id.editSainoEditTextEstero).Text))
            {
                FindViewById<TextView>(Resource.Id.editSainoEditTextEstero).Text = "203.0.113.10/";
            }

            string text = Intent.GetStringExtra("MyData") ?? "Data not available";

            // Only a start from the main page with MyData "IsFromMainPage" loads the saved values.
            // Otherwise the defaults stay.
            if (text == "IsFromMainPage")
            {
                string dataPathConfig = Path.Combine(Briteria.Common.App.Global.ConfigDataPath, "Config.xml");

                FindViewById<TextView>(Resource.Id.editSainoEditText).Text = GetRemoteAndLocalUrl(dataPathConfig)[0].Replace("http://", "").Replace("/DeviceService.asmx", "");
                FindViewById<TextView>(Resource.Id.editSainoEditTextEstero).Text = GetRemoteAndLocalUrl(dataPathConfig)[1].Replace("http://", "").Replace("/DeviceService.asmx", "");

                if (GetCompressValue(dataPathConfig) == "True")
                {
                    FindViewById<RadioButton>(Resource.Id.radioOn).Checked = true;
                }
                else
                {
                    FindViewById<RadioButton>(Resource.Id.radioOff).Checked = true;
                }
            }



            FindViewById<Button>(Resource.Id.buttonSizeAndSave).Click += delegate
            {
                string checkedText = "";
                string localUrl = FindViewById<TextView>(Resource.Id.editSainoEditText).Text;
                string remoteUrl = FindViewById<TextView>(Resource.Id.editSainoEditTextEstero).Text;
                if (FindViewById<RadioButton>(Resource.Id.radioOn).Checked)
                {
                    checkedText = "True";
                }
                else
                {
                    checkedText = "False";
                }

                // Both hosts must be non-empty and one compression option chosen before anything
                // is written.
                if (localUrl == "" || remoteUrl == "" || (FindViewById<RadioButton>(Resource.Id.radioOn).Checked == false && FindViewById<RadioButton>(Resource.Id.radioOff).Checked == false))
                {
                    Toast.MakeText(this, "All fields are obbliggatory !", ToastLength.Long).Show();
                    return;
                }

                string dataPathConfig = Path.Combine(Briteria.Common.App.Global.ConfigDataPath, "Config.xml");
                string dataDownloadConfig = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, "Config5.xml");

                // The internal file is written first, then the Downloads copy, then the config is
                // reloaded so Global sees the new values. SaveXml throws if either file is
                // missing.
                SaveXml(dataPathConfig, localUrl, remoteUrl, checkedText);

                SaveXml(dataDownloadConfig, localUrl, remoteUrl, checkedText);
                Briteria.Common.App.Global.ReloadConfigFile();

                Toast.MakeText(this, "Data Saved Successfully !!", ToastLength.Long).Show();

                Intent intent = new Intent(this, typeof(Login));
                StartActivityForResult(intent, 0);
            };

            FindViewById<Button>(Resource.Id.buttonClose).Click += delegate
            {
                string localUrl = FindViewById<TextView>(Resource.Id.editSainoEditText).Text;
                string remoteUrl = FindViewById<TextView>(Resource.Id.editSainoEditTextEstero).Text;
                // Close runs the same checks as save but writes nothing before opening Login.
                if (localUrl == "" || remoteUrl == "" || (FindViewById<RadioButton>(Resource.Id.radioOn).Checked == false && FindViewById<RadioButton>(Resource.Id.radioOff).Checked == false))
                {
                    Toast.MakeText(this, "All fields are obbliggatory !", ToastLength.Long).Show();
                    return;
                }
                StartActivity(typeof(Login));
                OverridePendingTransition(Resource.Animation.fade_in, Resource.Animation.fade_out);
            };
        }

        private void SaveXml(string xmlPath, string localUrlValue, string remoteUrlValue, string compressValue)
        {
            XDocument doc = XDocument.Load(xmlPath);
            doc.Descendants("add")
                    .Where(d =>
                        d.Attribute("key") != null &&
                        d.Attribute("key").Value == "LocalWebServiceUrl0")
                        .First().Attribute("value").Value = "http://" + localUrlValue + "/DeviceService.asmx";

            doc.Descendants("add")
                .Where(d =>
                    d.Attribute("key") != null &&
                    d.Attribute("key").Value == "RemoteWebServiceUrl0")
                    .First().Attribute("value").Value = "http://" + remoteUrlValue + "/DeviceService.asmx";

            doc.Descendants("add")
                .Where(d =>
                    d.Attribute("key") != null &&
                    d.Attribute("key").Value == "Compress0")
                    .First().Attribute("value").Value = compressValue;
            doc.Save(xmlPath);
        }
    }
}
