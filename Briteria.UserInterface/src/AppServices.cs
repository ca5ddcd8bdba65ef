/*
 * Gives static access to location, broadcast and sync services, each resolved from the XLabs
 * container on every property read, and reports errors by logging them and showing a long toast.
 * The short LogAndShow overload forwards an exception as an Error with no message to the full
 * overload, which builds the toast text, logs, then shows it.
 */
using System;
using Android.Content;
using Briteria.Logger;
using Briteria.UserInterface.Receivers;
using Briteria.UserInterface.Sync;
using Briteria.UserInterface.Utils;
using Toast = Android.Widget.Toast;
using ToastLength = Android.Widget.ToastLength;
using String = System.String;
using System.Runtime.CompilerServices;

namespace Briteria.UserInterface
{
    public static class AppServices
    {
        public static GpsLocationManager Location => XLabs.Ioc.Resolver.Resolve<GpsLocationManager>();

        public static BroadcastManager Broadcast => XLabs.Ioc.Resolver.Resolve<BroadcastManager>();

        public static SyncEngine Sync
        {
            get
            {
                return XLabs.Ioc.Resolver.Resolve<SyncEngine>();
            }
        }

        public static bool LogAndShow(Context context, Exception ex, LogData logData=null, bool pleaseTryAgainSuffix = false,
                [CallerMemberName]string name = "",
                [CallerLineNumber]int line = -1,
                [CallerFilePath]string path = "")
        {
            return LogAndShow(context, null, LogType.Error, ex, logData, pleaseTryAgainSuffix, name, line, path);
        }

        public static bool LogAndShow(Context context, String message, LogType type, Exception ex = null, LogData logData=null,
            bool pleaseTryAgainSuffix = false,
            [CallerMemberName]string name = "",
                [CallerLineNumber]int line = -1,
                [CallerFilePath]string path = "")
        {
            var txt = message;
            if (ex != null)
            {
                // For message "Upload failed" and exception message "Timeout", the toast reads
                // "Upload failed, Timeout".
                txt = !String.IsNullOrEmpty(message) ? message + ", " + ex.Message : ex.Message;
            }
            if (pleaseTryAgainSuffix)
            {
                // The line break is added only when text already exists, so a bare hint starts
                // without a blank line.
                if (!String.IsNullOrWhiteSpace(txt))
                {
                    txt += Environment.NewLine;
                }
                txt += "Please try again";
            }
           // The logger gets the original message, not the toast text, and its result becomes the
           // return value.
           var result = Logger.Logger.Default.Log(message, type, ex, logData, name, line, path);
           var t = Toast.MakeText(context, txt, ToastLength.Long);
            t.Show();
            return result;
        }
    }
}
