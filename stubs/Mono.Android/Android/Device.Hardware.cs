// Stand-in: what the device's hardware, its file picker and Google Play services answer (not an Android API), set by the host or
// a test. By default: no fingerprint sensor, no NFC reader, nothing in front of the camera, no GPS fix, Play services present.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;

namespace Android
{
    public static partial class Device
    {
        /// <summary>The device has a fingerprint sensor (Plugin.Fingerprint); a finger is enrolled; a touch is accepted.</summary>
        public static bool FingerprintSensor { get; set; }
        public static bool FingerprintEnrolled { get; set; } = true;
        public static bool FingerprintAccepted { get; set; } = true;

        /// <summary>The device has an NFC reader (Plugin.NFC), switched on or off; while switched on it hands the tags it
        /// reads to the app that listens (NfcListener, set by Plugin.NFC's StartListening; null: none).</summary>
        public static bool NfcReader { get; set; }
        public static bool NfcEnabled { get; set; }
        public static System.Action<string> NfcListener { get; set; }

        /// <summary>What a barcode scan sees (ZXing.Mobile): the text of a code, or an image file decoded by ZXing.
        /// Neither set: the user cancels the scan.</summary>
        public static string ScanText { get; set; }
        public static string ScanImage { get; set; }

        /// <summary>The file the user picks in the system's file picker (Xamarin.Essentials.FilePicker); null: cancels.</summary>
        public static string PickedFile { get; set; }

        /// <summary>The picture or video the camera app takes: copied where the capture intent's MediaStore.ExtraOutput
        /// points when the camera returns Ok (ReturnFromOutside), then cleared.</summary>
        public static string CameraFile { get; set; }

        /// <summary>The device has Google Play services (GCM, Instance ID); false: missing.</summary>
        public static bool PlayServices { get; set; } = true;

        /// <summary>The notifications the app shows, oldest first (a tap: TapNotification).</summary>
        public static List<Notification> Notifications { get; } = new List<Notification>();

        /// <summary>The GPS receiver gets a fix: the app's location listeners hear of it.</summary>
        public static void Gps(double latitude, double longitude)
        {
            Run(() => LocationManager.Fix(new Location { Latitude = latitude, Longitude = longitude }));
            WaitIdle();
        }

        /// <summary>One GCM message with these data ("KEY=VALUE KEY=VALUE ...", a value may hold spaces) comes in:
        /// Play services start the app's GcmListenerService (its RECEIVE intent filter) with it.</summary>
        public static void Push(string keyValues)
        {
            if (!PlayServices)
                throw new InvalidOperationException("the device has no Google Play services");
            var data = new Bundle();
            foreach (var kv in Regex.Split(keyValues.Trim(), @"\s+(?=[^\s=]+=)"))
                data.PutString(kv.Split('=', 2)[0], kv.Contains('=') ? kv.Split('=', 2)[1] : "");
            if (StartService(App, new Intent("com.google.android.c2dm.intent.RECEIVE").PutExtra("from", Android.Gms.Iid.InstanceID.Sender).PutExtra("data", data)) == null)
                throw new InvalidOperationException("the app has no GCM listener");
            WaitIdle();
        }

        /// <summary>A tap on the newest notification: its content intent starts (an auto-cancel one goes away).</summary>
        public static void TapNotification()
        {
            Notification n;
            lock (Notifications)
            {
                n = Notifications.Count > 0 ? Notifications[Notifications.Count - 1] : throw new InvalidOperationException("no notification");
                if (n.AutoCancel)
                    Notifications.Remove(n);
            }
            // The content intent is always started as an activity here, whereas Android sends a
            // PendingIntent as whatever it was made for, including a service or a broadcast.
            if (n.ContentIntent != null)
                Run(() => App.StartActivity(n.ContentIntent.Intent));
            WaitIdle();
        }
    }
}
