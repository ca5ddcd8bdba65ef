using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Net;
using Android.Webkit;
using System.IO;
using Java.Lang;
using Briteria.Resources.Pages;
using Android.Graphics;
using Android.Util;
using System.Collections.Generic;
using Logger;

namespace Briteria.UserInterface.Resources.Utils
{
	public static class FileManager
	{
        public async static void OpenAVI(string fileUri, Context _Context) {
            Intent intent = new Intent();
            intent.SetAction(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.Parse("file://"+fileUri), "video/*");
            IList<Android.Content.PM.ResolveInfo> resolvedList = _Context.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
            if (resolvedList.Count > 0)
            {
                foreach (var resolved in resolvedList)
                {
                    if (resolved.ActivityInfo.PackageName.Equals("com.mxtech.videoplayer.ad"))
                    {
                        intent.SetClassName(resolved.ActivityInfo.PackageName, resolved.ActivityInfo.Name);
                        _Context.StartActivity(intent);
                        return;
                    }
                }
            }
            // The fallback requires _Context to be a NavigationInFolder, since the cast throws
            // otherwise, and it uses that page's fullFileUri. The MIME type comes from the text
            // after the last dot of fileUri, so clip.mp4 gives mp4 and then its mapped type.
            intent.SetDataAndType(Android.Net.Uri.Parse("file://" + ((NavigationInFolder)_Context).fullFileUri),  MimeTypeMap.Singleton.GetMimeTypeFromExtension(fileUri.Split('.').Last()));
            _Context.StartActivity(intent);
        }
        /// <summary>
        /// Shows images in ImageFullPage: ImageViewerNumber carries numberOfImage and
        /// ImageViewerPath carries the list of image paths.
        /// </summary>
        public static void OpenImage(string fileUri, int numberOfImage, List<string> ImagesList, Context _Context) {
            Intent intent = new Intent(_Context, typeof(ImageFullPage));
            intent.PutExtra("ImageViewerNumber", numberOfImage); 
            intent.PutStringArrayListExtra("ImageViewerPath", ImagesList);
            _Context.StartActivity(intent);
        }

        /// <summary>
        /// Does the same as the other overload and also adds ImageViewerID with a list of integer
        /// IDs.
        /// </summary>
        public static void OpenImage(string fileUri, int numberOfImage, List<string> ImagesList, List<Java.Lang.Integer> ImageViewerID, Context _Context) {
            Intent intent = new Intent(_Context, typeof(ImageFullPage));
            intent.PutExtra("ImageViewerNumber", numberOfImage);
            intent.PutStringArrayListExtra("ImageViewerPath", ImagesList);
            intent.PutIntegerArrayListExtra("ImageViewerID", ImageViewerID);
            _Context.StartActivity(intent);
        }


        /// <summary>
        /// Launches only when a resolver of an application/msword view intent belongs to one
        /// specific office app package. Otherwise nothing opens and the caller is not told.
        /// </summary>
        public async static void OpenDOC(string fileUri, Context _Context)
        {       
            Intent intent = new Intent();
            intent.SetAction(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.Parse("file://" + fileUri),
                              "application/msword");
            IList<Android.Content.PM.ResolveInfo> resolvedList = _Context.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
            if (resolvedList.Count > 0)
            {
                foreach (var resolved in resolvedList)
                {
                    if (resolved.ActivityInfo.PackageName.Equals("com.quickoffice.android")) {
                        intent.SetClassName(resolved.ActivityInfo.PackageName, resolved.ActivityInfo.Name);
                        _Context.StartActivity(intent);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the OpenDOC pattern with the Excel MIME type and the same target package.
        /// </summary>
        public async static void OpenXLS(string fileUri, Context _Context)
        {
            Intent intent = new Intent();
            intent.SetAction(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.Parse("file://" + fileUri),
                              "application/vnd.ms-excel");
            IList<Android.Content.PM.ResolveInfo> resolvedList = _Context.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
            if (resolvedList.Count > 0)
            {
                foreach (var resolved in resolvedList)
                {
                    if (resolved.ActivityInfo.PackageName.Equals("com.quickoffice.android"))
                    {
                        intent.SetClassName(resolved.ActivityInfo.PackageName, resolved.ActivityInfo.Name);
                        _Context.StartActivity(intent);
                    }
                }
            }
            
        }

        /// <summary>
        /// Returns silently when the file does not exist. It then tries the launch intent of one
        /// PDF reader package, then of the office package, and finally a bare Intent. Whichever
        /// intent it gets becomes an ACTION_VIEW for application/pdf.
        /// </summary>
        public async static void OpenPDF(string fileUri, Context _Context) {
            if (!System.IO.File.Exists(fileUri)) {
                return;
            }
            Intent intent = _Context.PackageManager.GetLaunchIntentForPackage("com.adobe.reader");
            if (intent == null)
            {
                intent = _Context.PackageManager.GetLaunchIntentForPackage("com.quickoffice.android");
            }
            if (intent == null)
            {
                intent = new Intent();
            }
            intent.SetAction(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.Parse("file://" + fileUri),
                              "application/pdf");
            _Context.StartActivity(intent);
        }

        /// <summary>
        /// Follows the OpenDOC pattern for application/dwg, aimed at one DWG viewer package. When
        /// no resolver matches, nothing opens.
        /// </summary>
        public async static void OpenDWG(string fileUri, Context _Context)
        {
            Intent intent = new Intent();
            intent.SetAction(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.Parse("file://" + fileUri),
                              "application/dwg");
            IList<Android.Content.PM.ResolveInfo> resolvedList = _Context.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
            if (resolvedList.Count > 0)
            {
                foreach (var resolved in resolvedList)
                {
                    if (resolved.ActivityInfo.PackageName.Equals("com.dwgsee.dwgviewer"))
                    {

                        intent.SetClassName(resolved.ActivityInfo.PackageName, resolved.ActivityInfo.Name);
                        _Context.StartActivity(intent);
                    }
                }
            }

        }

        public async static void OpenHTML(string fileUri, Context _Context)
        {
            Intent intent = new Intent(_Context, typeof(Briteria.Resources.Pages.Browser));
            List<string> lista = new List<string>();
            lista.Add(Android.Net.Uri.Parse(fileUri).ToString().Split('/').Last());
            intent.PutStringArrayListExtra("BrowserPath", lista);
            intent.PutExtra("BrowserURL", "file://" + fileUri);
            _Context.StartActivity(intent);
        }
    }
}
