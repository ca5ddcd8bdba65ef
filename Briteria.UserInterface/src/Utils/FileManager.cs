/*
 * Opens attachment files on Android by choosing a viewer for each content type and launching it
 * through an intent. It also provides folder deletion helpers and looks up attachment revision
 * numbers. OpenFile and OpenFileWithRevision are the entry points: they classify the file name
 * through ContentHelper, decrypt stored attachments unless they are still pending upload, and hand
 * the resulting path to a per-type opener. Most external openers get the data Uri from
 * GetUriForFile, start a preferred package explicitly if one matches, and otherwise start the
 * implicit intent, showing a toast when nothing can handle it. When attachment ids are supplied,
 * document openers work on a prefixed copy made by CreateNewInstance, which stores the copy's
 * write time and the highest known revision in Globals.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using Java.IO;
using Newtonsoft.Json;
using Briteria.Common;
using Briteria.Logger;
using Briteria.Storage;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UIEntities.Enums;
using Briteria.UserInterface.Datastore;
using Briteria.UserInterface.Pages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IOFile = System.IO.File;
using JFile = Java.IO.File;
using System.Text.RegularExpressions;

namespace Briteria.UserInterface.Utils
{
    public static class FileManager
    {
        /// <summary>
        /// Preferred viewer packages, one per external type. When a resolved activity belongs to
        /// one of these, it is targeted explicitly so the system chooser is skipped.
        /// </summary>
        private const string DefaultAviApplicationPackageName = "com.mxtech.videoplayer.ad";
        private const string DefaultDocApplicationPackageName = "com.google.android.apps.docs.editors.docs";
        private const string DefaultXlsApplicationPackageName = "com.google.android.apps.docs.editors.sheets";
        private const string DefaultPdfApplicationPackageName = "com.adobe.reader";
        private const string DefaultDwgApplicationPackageName = "com.dwgsee.dwgviewer";

        /// <summary>
        /// Toast text shown whenever starting an implicit intent throws ActivityNotFoundException.
        /// </summary>
        public const string NoApplicationForThisFileMessage = "No Application Available to View this file";
        /// <summary>
        /// Matches a trailing "_Rev&lt;1-3 digits&gt;_&lt;8 digits&gt;" suffix on a name without
        /// extension. For "Plan_Rev3_11112222", group 1 is "3" and stripping the suffix leaves
        /// "Plan".
        /// </summary>
        public const string MaxRevisionRegexPattern = @"_Rev(\d{1,3})_\d{8}$";

        /// <summary>
        /// Tries the preferred video package first, using the generic "video" type for the query.
        /// If that package is not found, it retypes the intent from the file extension and starts
        /// it implicitly.
        /// </summary>
        public static void OpenAVI(string filePath, Context context)
        {
            var intent = new Intent();
            intent.SetAction(Intent.ActionView);
            JFile file = new JFile(filePath);
            
            // SetFlags replaces any earlier flags, so read permission is granted again here
            // together with the new-task and new-document flags.
            intent.SetDataAndType(GetUriForFile(context, file), "video");
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.NewDocument | ActivityFlags.GrantReadUriPermission);

            // Only activities that accept the default category are listed, which is the same set
            // an implicit start could reach.
            var resInfo = ((Activity)context).PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);

            foreach (var resolveInfo in resInfo)
            {
                var packageName = resolveInfo.ActivityInfo.PackageName;
                var className = resolveInfo.ActivityInfo.Name;

                // An explicit start outside the try block is not guarded by the toast fallback.
                if (packageName.Equals(DefaultAviApplicationPackageName))
                {
                    intent.SetClassName(packageName, className);
                    ((Activity)context).StartActivity(intent);
                    return;
                }
            }

            try
            {
                // The extension's leading dot is trimmed before the MIME lookup, so "clip.avi" is
                // looked up as "avi". A path without an extension is looked up with an empty
                // string.
                intent.SetDataAndType(GetUriForFile(context, file), MimeTypeMap.Singleton.GetMimeTypeFromExtension((Path.GetExtension(filePath) ?? string.Empty).TrimStart('.')));

                ((Activity)context).StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText((Activity)context, NoApplicationForThisFileMessage, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Plays audio in the app's own AudioRecorder activity in player-only mode. The file path
        /// is passed in the extra that names a recorder folder.
        /// </summary>
        public static void OpenAudio(string filePath, Context context)
        {
            try
            {
                var intent = new Intent(context, typeof(AudioRecorder));
                intent.PutExtra("AudioRecorder_PlayerOnly", true);
                intent.PutExtra("AudioRecorder_RecorderFolderPath", filePath);
                ((Activity)context).StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText((Activity)context, NoApplicationForThisFileMessage, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Shows one image full screen by path, with gallery mode turned off.
        /// </summary>
        public static void OpenImage(string filePath, Context context)
        {
            var intent = new Intent((Activity)context, typeof(ImageFullScreen));
            intent.PutExtra("ImageFullScreen_GalleryMode", false);
            intent.PutStringArrayListExtra("ImageFullScreen_ImagePaths", new List<string>() { filePath });
            ((Activity)context).StartActivity(intent);
        }

        /// <summary>
        /// Opens the in-app full-screen viewer on a list of paths. startIndex selects the image
        /// shown first and is passed through without a range check.
        /// </summary>
        public static void OpenImageGallery(List<string> filePaths, int startIndex, Context context)
        {
            var intent = new Intent((Activity)context, typeof(ImageFullScreen));
            intent.PutExtra("ImageFullScreen_GalleryMode", true);
            intent.PutStringArrayListExtra("ImageFullScreen_ImagePaths", filePaths);
            intent.PutExtra("ImageFullScreen_StartImageIndex", startIndex);
            ((Activity)context).StartActivity(intent);
        }

        /// <summary>
        /// Same as the path overload, but the FileData is passed as an XML string because intent
        /// extras here carry string lists.
        /// </summary>
        public static void OpenImage(FileData imageInfo, Context context)
        {
            var intent = new Intent((Activity)context, typeof(ImageFullScreen));
            intent.PutExtra("ImageFullScreen_GalleryMode", false);
            intent.PutStringArrayListExtra("ImageFullScreen_ImageInfos",
                new List<string>() { Storage.SerDes.ObjectToXmlString(imageInfo) });
            ((Activity)context).StartActivity(intent);
        }

        /// <summary>
        /// Serializes each FileData to XML in list order, so startIndex refers to the same position
        /// in the serialized list. The activity is started for result with request code 10000.
        /// </summary>
        public static void OpenImageGallery(List<FileData> imageInfos, int startIndex, Context context)
        {
            var intent = new Intent((Activity)context, typeof(ImageFullScreen));
            intent.PutExtra("ImageFullScreen_GalleryMode", true);
            var tempList = new List<string>();
            foreach (var info in imageInfos)
            {
                tempList.Add(Storage.SerDes.ObjectToXmlString(info));
            }
            intent.PutStringArrayListExtra("ImageFullScreen_ImageInfos", tempList);
            intent.PutExtra("ImageFullScreen_StartImageIndex", startIndex);

            ((Activity)context).StartActivityForResult(intent, 10000);
        }

        /// <summary>
        /// Opens a Word document, preferring the configured editor package. When attachmentId is
        /// positive the start is for result, and that id becomes the request code.
        /// </summary>
        public static void OpenDOC(string filePath, Context context, int attachmentId = 0, int maxRevision = 0, int attId = 0)
        {
            var intent = new Intent();
            intent.SetAction(Intent.ActionView);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            // Both ids must be positive before the file is copied with CreateNewInstance.
            // Otherwise the original file is opened directly.
            if (attachmentId > 0 && attId > 0)
            {
                var newFilePath = CreateNewInstance(filePath, maxRevision);
                JFile file = new JFile(newFilePath);
                intent.SetDataAndType(GetUriForFile(context, file), "application/msword");
            }
            else
            {
                JFile file = new JFile(filePath);
                intent.SetDataAndType(GetUriForFile(context, file), "application/msword");
            }

            // The data and type must already be set before this query, because activity resolution
            // matches on them.
            var resInfo = ((Activity)context).PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);

            foreach (var resolveInfo in resInfo)
            {
                var packageName = resolveInfo.ActivityInfo.PackageName;
                var className = resolveInfo.ActivityInfo.Name;

                if (packageName.Equals(DefaultDocApplicationPackageName))
                {
                    intent.SetClassName(packageName, className);
                    // The request code is attachmentId, so the caller's result callback can tell
                    // which attachment the editor returned for.
                    if (attachmentId > 0)
                    {
                        ((Activity)context).StartActivityForResult(intent, attachmentId);
                        return;
                    }
                    else
                    {
                        ((Activity)context).StartActivity(intent);
                        return;
                    }

                }
            }

            // Fallback when the preferred package is absent: the same intent starts implicitly,
            // with the same choice between a plain start and a start for result.
            try
            {
                if (attachmentId > 0)
                {
                    ((Activity)context).StartActivityForResult(intent, attachmentId);
                }
                else
                {
                    ((Activity)context).StartActivity(intent);
                }
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText((Activity)context, NoApplicationForThisFileMessage, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Same flow as OpenDOC, using the spreadsheet MIME type and the preferred spreadsheet
        /// package.
        /// </summary>
        public static void OpenXLS(string filePath, Context context, int attachmentId = 0, int maxRevision = 0, int attId = 0)
        {
            var intent = new Intent();
            intent.SetAction(Intent.ActionView);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            // A copy is made only when both attachmentId and attId are positive. Callers that pass
            // only a request code open the original path.
            if (attachmentId > 0 && attId > 0)
            {
                var newFilePath = CreateNewInstance(filePath, maxRevision);
                JFile file = new JFile(newFilePath);
                intent.SetDataAndType(GetUriForFile(context, file), "application/vnd.ms-excel");
            }
            else
            {
                JFile file = new JFile(filePath);
                intent.SetDataAndType(GetUriForFile(context, file), "application/vnd.ms-excel");
            }

            var resInfo = ((Activity)context).PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);

            foreach (var resolveInfo in resInfo)
            {
                var packageName = resolveInfo.ActivityInfo.PackageName;
                var className = resolveInfo.ActivityInfo.Name;

                if (packageName.Equals(DefaultXlsApplicationPackageName))
                {
                    intent.SetClassName(packageName, className);
                    if (attachmentId > 0)
                    {
                        ((Activity)context).StartActivityForResult(intent, attachmentId);
                        return;
                    }
                    else
                    {
                        ((Activity)context).StartActivity(intent);
                        return;
                    }
                }
            }

            try
            {
                if (attachmentId > 0)
                {
                    ((Activity)context).StartActivityForResult(intent, attachmentId);
                }
                else
                {
                    ((Activity)context).StartActivity(intent);
                }
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText((Activity)context, NoApplicationForThisFileMessage, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Opens the app's own PdfViewer for result with request code 70, passing the path, the
        /// attachment id and the read-only flag as extras.
        /// </summary>
        public static void OpenPDF(string filePath, Context context, int attId, bool readOnly = false)
        {
            // Calls such as OpenPDF(path, ctx, 0, true) resolve to this overload because the
            // fourth argument is a bool.
            Intent PDFviewer = new Intent(context, typeof(PdfViewer));
            PDFviewer.PutExtra("attachment_path", filePath);
            PDFviewer.PutExtra("attachment_Id", attId);
            PDFviewer.PutExtra("attachment_readonly", readOnly);
            ((Activity)context).StartActivityForResult(PDFviewer, 70);

            ((Activity)context).OverridePendingTransition(Resource.Animation.fadein, Resource.Animation.fadeout);
        }

        /// <summary>
        /// Opens a PDF in an external app, preferring the configured reader package. intentId, when
        /// positive, is used as the request code for a start for result.
        /// </summary>
        public static void OpenPDFAsIntent(string filePath, Context context, int intentId = 0)
        {
            var intent = new Intent();
            intent.SetAction(Intent.ActionView);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            JFile file = new JFile(filePath);
            intent.SetDataAndType(GetUriForFile(context, file), "application/pdf");
            // Uses the same resolve-then-fallback pattern as the other external openers. Only the
            // implicit start is wrapped in the try.
            var resInfo = ((Activity)context).PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            foreach (var resolveInfo in resInfo)
            {
                var packageName = resolveInfo.ActivityInfo.PackageName;
                var className = resolveInfo.ActivityInfo.Name;

                if (packageName.Equals(DefaultPdfApplicationPackageName))
                {
                    intent.SetClassName(packageName, className);
                    if (intentId > 0)
                    {
                        ((Activity)context).StartActivityForResult(intent, intentId);
                        return;
                    }
                    else
                    {
                        ((Activity)context).StartActivity(intent);
                        return;
                    }
                }
            }

            try
            {
                if (intentId > 0)
                {
                    ((Activity)context).StartActivityForResult(intent, intentId);
                }
                else
                {
                    ((Activity)context).StartActivity(intent);
                }
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText((Activity)context, NoApplicationForThisFileMessage, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Private external-app PDF opener. Unlike OpenDOC, the third parameter here is attId and
        /// the fifth is attachmentId.
        /// </summary>
        private static void OpenPDF(string filePath, Context context, int attId = 0, int maxRevision = 0, int attachmentId = 0)
        {
            var intent = new Intent();
            intent.SetAction(Intent.ActionView);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            // The copy and the start for result both depend on attachmentId. attId only takes part
            // in the copy condition.
            if (attachmentId > 0 && attId > 0)
            {
                var newFilePath = CreateNewInstance(filePath, maxRevision);
                JFile file = new JFile(newFilePath);
                intent.SetDataAndType(GetUriForFile(context, file), "application/pdf");
            }
            else
            {
                JFile file = new JFile(filePath);
                intent.SetDataAndType(GetUriForFile(context, file), "application/pdf");
            }
            var resInfo = ((Activity)context).PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);

            foreach (var resolveInfo in resInfo)
            {
                var packageName = resolveInfo.ActivityInfo.PackageName;
                var className = resolveInfo.ActivityInfo.Name;

                if (packageName.Equals(DefaultPdfApplicationPackageName))
                {
                    intent.SetClassName(packageName, className);
                    if (attachmentId > 0)
                    {
                        ((Activity)context).StartActivityForResult(intent, attachmentId);
                        return;
                    }
                    else
                    {
                        ((Activity)context).StartActivity(intent);
                        return;
                    }
                }
            }

            try
            {
                if (attachmentId > 0)
                {
                    ((Activity)context).StartActivityForResult(intent, attachmentId);
                }
                else
                {
                    ((Activity)context).StartActivity(intent);
                }
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText((Activity)context, NoApplicationForThisFileMessage, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Same flow as OpenDOC, using the "application/dwg" type and the preferred drawing viewer
        /// package.
        /// </summary>
        public static void OpenDWG(string filePath, Context context, int attachmentId = 0, int maxRevision = 0, int attId = 0)
        {
            var intent = new Intent();
            intent.SetAction(Intent.ActionView);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            // With both ids positive, the viewer receives the "1_" copy, and Globals record its
            // write time and maxRevision.
            if (attachmentId > 0 && attId > 0)
            {
                var newFilePath = CreateNewInstance(filePath, maxRevision);
                JFile file = new JFile(newFilePath);
                intent.SetDataAndType(GetUriForFile(context, file), "application/dwg");
            }
            else
            {
                JFile file = new JFile(filePath);
                intent.SetDataAndType(GetUriForFile(context, file), "application/dwg");
            }
            var resInfo = ((Activity)context).PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);

            foreach (var resolveInfo in resInfo)
            {
                var packageName = resolveInfo.ActivityInfo.PackageName;
                var className = resolveInfo.ActivityInfo.Name;

                if (packageName.Equals(DefaultDwgApplicationPackageName))
                {
                    intent.SetClassName(packageName, className);
                    if (attachmentId > 0)
                    {
                        ((Activity)context).StartActivityForResult(intent, attachmentId);
                        return;
                    }
                    else
                    {
                        ((Activity)context).StartActivity(intent);
                        return;
                    }
                }
            }

            try
            {
                if (attachmentId > 0)
                {
                    ((Activity)context).StartActivityForResult(intent, attachmentId);
                }
                else
                {
                    ((Activity)context).StartActivity(intent);
                }
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText((Activity)context, NoApplicationForThisFileMessage, ToastLength.Short).Show();
            }
        }


        public static void OpenHTML(string fileUri, Context context)
        {
            var intent = new Intent((Activity)context, typeof(Browser));

            var pathList = new List<String>();
            // Takes the last '/' segment, so "dir/page.html" yields "page.html".
            pathList.Add(Android.Net.Uri.Parse(fileUri).ToString().Split('/').Last());
            intent.PutStringArrayListExtra("BrowserPath", pathList);
            intent.PutExtra("BrowserURL", "file://" + fileUri);

            ((Activity)context).StartActivity(intent);
        }

        /// <summary>
        /// Last-resort opener for any other document type: the MIME type comes from the extension
        /// and there is no preferred package.
        /// </summary>
        public static void OpenGenericFile(string filePath, Context context)
        {
            JFile file = new JFile(filePath);

            var intent = new Intent();
            intent.SetAction(Intent.ActionView);

            // For an extension that the MIME table does not know, the type passed may be null.
            intent.SetDataAndType(GetUriForFile(context, file), MimeTypeMap.Singleton.GetMimeTypeFromExtension((Path.GetExtension(filePath) ?? string.Empty).TrimStart('.')));
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.NewDocument | ActivityFlags.GrantReadUriPermission);

            try
            {
                ((Activity)context).StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText((Activity)context, NoApplicationForThisFileMessage, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Extension method that runs DirectoryInfo.Delete on a task from Task.Factory.StartNew.
        /// Any exception from the delete surfaces through the returned Task, not at the call.
        /// </summary>
        public static Task DeleteAsync(this DirectoryInfo fi, bool recursive = false)
        {
            return Task.Factory.StartNew(() => fi.Delete(recursive));
        }

        /// <summary>
        /// Deletes a folder tree depth-first and logs failures instead of throwing. A missing
        /// folder is a no-op.
        /// </summary>
        public static void RecursiveDelete(DirectoryInfo baseDir)
        {
            try
            {
                if (!baseDir.Exists)
                {
                    return;
                }

                // Each child is handled by its own call, so a failure inside one subfolder is
                // logged there and the loop goes on with its siblings.
                foreach (var dir in baseDir.EnumerateDirectories())
                {
                    RecursiveDelete(dir);
                }

                // The recursive delete removes whatever the child calls left behind, including
                // files at this level.
                baseDir.Delete(true);
            }
            catch (Exception e)
            {
                // Only the folder's own name is logged, not its full path.
                Briteria.Logger.Logger.Default.Log(string.Format("Exception during delete folder {0}", baseDir.Name), e);
            }
        }

        /// <summary>
        /// Opens an image for editing on a "1_" copy next to the original. The copy's write time
        /// and maxRevision are stored in Globals, and the edit intent is started for result with
        /// attachmentId as the request code.
        /// </summary>
        public static void OpenImg(string filePath, Context context, int attachmentId = 0, int maxRevision = 0)
        {
            string curFile = filePath;

            // Cuts the path back to its folder, keeping the trailing slash. With no '/',
            // LastIndexOf gives -1 and Remove(0) leaves an empty folder, so the copy is a bare
            // relative name.
            filePath = filePath.TrimEnd('/');
            filePath = filePath.Remove(filePath.LastIndexOf('/') + 1);

            // Example: "dir/photo.jpg" becomes "dir/1_photo.jpg".
            var newFilePath = Path.Combine(filePath, "1_" + curFile.Split('/').Last());

            // Overwrite is true, so a copy left by an earlier open is replaced.
            IOFile.Copy(curFile, newFilePath, true);

            var intent = new Intent();
            // ActionEdit together with the wildcard image type lets any image editor respond.
            intent.SetAction(Intent.ActionEdit);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            JFile file = new JFile(newFilePath);
            intent.SetDataAndType(GetUriForFile(context, file), "image/*");

            // Recorded after the copy and before the start, so the value reflects the untouched
            // copy.
            Globals.GetLastWriteTime = IOFile.GetLastWriteTime(newFilePath);
            Globals.GetMaxRevision = maxRevision;

            try
            {
                ((Activity)context).StartActivityForResult(intent, attachmentId);
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText((Activity)context, NoApplicationForThisFileMessage, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Copies the file to "1_&lt;name&gt;" in the same folder, overwriting any existing copy.
        /// It stores the copy's last write time and the given maxRevision in Globals and returns
        /// the copy's path. Example: "dir/Spec.doc" becomes "dir/1_Spec.doc".
        /// </summary>
        private static string CreateNewInstance(string filePath, int maxRevision)
        {
            string localFile = string.Empty;
            string curFile = filePath;

            // Trailing slashes are trimmed first so that LastIndexOf finds the separator before
            // the file name.
            filePath = filePath.TrimEnd('/');
            filePath = filePath.Remove(filePath.LastIndexOf('/') + 1);

            localFile = Path.Combine(filePath, "1_" + curFile.Split('/').Last());

            IOFile.Copy(curFile, localFile, true);

            // These two Globals are overwritten on every call, so only the most recent copy's
            // values are kept.
            Globals.GetLastWriteTime = IOFile.GetLastWriteTime(localFile);
            Globals.GetMaxRevision = maxRevision;
            return localFile;
        }

        /// <summary>
        /// Finds the highest revision among attachments sharing this attachment's parent. The
        /// parent is the first non-null of RideId, CategoryId, ActivityId and ScheduledActivityId,
        /// in that order. The returned Type records which parent was used.
        /// </summary>
        internal static async Task<MaxRevision> GetMaxRevisionAsync(DB_Attachment attachment, AttachmentDbRepoAsync attDbRepo)
        {
            var rev = new MaxRevision() { Value = 0 };
            List<DB_Attachment> attachments = null;
            // The order of checks decides the scope when several ids are set: a ride id wins over
            // all others.
            if (attachment.RideId.HasValue)
            {
                rev.Type = RevisionType.Ride;
                attachments = await attDbRepo.GetRideAttachments(attachment.RideId.GetValueOrDefault(), true);
            }
            else
            if (attachment.CategoryId.HasValue)
            {
                rev.Type = RevisionType.Category;
                attachments = await attDbRepo.GetCategoryAttachments(attachment.CategoryId.GetValueOrDefault(), true);
            }
            else
            if (attachment.ActivityId.HasValue)
            {
                rev.Type = RevisionType.Activity;
                attachments = await attDbRepo.GetActivityAttachments(attachment.ActivityId.GetValueOrDefault());
            }
            else
            if (attachment.ScheduledActivityId.HasValue)
            {
                rev.Type = RevisionType.ScheduledActivity;
                attachments = await attDbRepo.GetScheduledActivityAttachments(attachment.ScheduledActivityId.GetValueOrDefault());
            }
            else
            {
                // An attachment with none of the four parent ids cannot be given a revision, and
                // the caller receives this exception.
                throw new NotImplementedException("MaxRevision not valid for attachment");
            }
            return GetRevision(attachment, rev, attachments);
        }

        /// <summary>
        /// Synchronous twin of GetMaxRevisionAsync, with the same order of parent checks and the
        /// same exception when no parent id is set.
        /// </summary>
        internal static MaxRevision GetMaxRevision(DB_Attachment attachment, AttachmentDbRepo attDbRepo)
        {
            var rev = new MaxRevision() { Value = 0 };
            List<DB_Attachment> attachments = null;
            if (attachment.RideId.HasValue)
            {
                rev.Type = RevisionType.Ride;
                attachments = attDbRepo.GetRideAttachments(attachment.RideId.GetValueOrDefault(), true);
            }
            else
            if (attachment.CategoryId.HasValue)
            {
                rev.Type = RevisionType.Category;
                attachments = attDbRepo.GetCategoryAttachments(attachment.CategoryId.GetValueOrDefault(), true);
            }
            else
            if (attachment.ActivityId.HasValue)
            {
                rev.Type = RevisionType.Activity;
                attachments = attDbRepo.GetActivityAttachments(attachment.ActivityId.GetValueOrDefault());
            }
            else
            if (attachment.ScheduledActivityId.HasValue)
            {
                rev.Type = RevisionType.ScheduledActivity;
                attachments = attDbRepo.GetScheduledActivityAttachments(attachment.ScheduledActivityId.GetValueOrDefault());
            }
            else
            {
                throw new NotImplementedException("MaxRevision not valid for attachment");
            }
            return GetRevision(attachment, rev, attachments);
        }

        /// <summary>
        /// Scans the sibling list for names whose base, with the revision suffix removed, equals
        /// this attachment's base. It keeps the largest suffix number in rev.Value, which starts at
        /// 0, so 0 is returned when nothing matches.
        /// </summary>
        private static MaxRevision GetRevision(DB_Attachment attachment, MaxRevision rev, List<DB_Attachment> attachments)
        {
            // Trailing spaces are trimmed before stripping, because the pattern is anchored at the
            // end. Example: "Plan_Rev2_11112222.doc" gives the base "Plan".
            string fileName = Regex.Replace(Path.GetFileNameWithoutExtension(attachment.FileName).TrimEnd(), MaxRevisionRegexPattern, "");
            // This matcher ignores case, while the Regex.Replace calls used for the base
            // comparison are case-sensitive.
            var regex = new Regex(MaxRevisionRegexPattern, RegexOptions.IgnoreCase);
            foreach (var attach in attachments)
            {
                string tempFileName = Path.GetFileNameWithoutExtension(attach.FileName).TrimEnd();
                // Siblings named "Plan.doc", "Plan_Rev2_11112222.doc" and "Plan_Rev5_33334444.pdf"
                // all share the base "Plan", whatever their extension.
                if (Regex.Replace(tempFileName, MaxRevisionRegexPattern, "").Equals(fileName))
                {
                    // A sibling without a suffix still passes the base check but fails this match,
                    // so it adds nothing.
                    var match = regex.Match(tempFileName);
                    if (match.Success)
                    {
                        Group group = match.Groups[1]; //Grab the first group, which is the number inside the parenthesis
                        int val = 0;
                        // The pattern allows at most three digits, so values range from 0 to 999
                        // and TryParse cannot overflow.
                        if (!string.IsNullOrEmpty(group.Value) && int.TryParse(group.Value, out val))
                        {
                            // Using strictly greater keeps the first of several equal values. With
                            // revisions 2 and 5 the result is 5.
                            if (val > rev.Value)
                            {
                                rev.Value = val;
                            }
                        }
                    }
                }
            }
            return rev;
        }

        internal static void OpenFileResultHandler()
        {
        }

        internal static Android.Net.Uri GetUriForFile(Context context, JFile f)
        {
            try
            {
                // The SDK level is compared as an int, so level 24 and above take the provider
                // branch.
                if ((int)Build.VERSION.SdkInt >= 24)
                {
                    return AndroidX.Core.Content.FileProvider.GetUriForFile(context, context.ApplicationContext.PackageName + ".fileprovider", f);
                }
            }
            catch (Java.Lang.IllegalArgumentException iae)
            {
                // An IllegalArgumentException is logged and swallowed, so execution falls through
                // to Uri.FromFile below.
                Briteria.Logger.Logger.Default.Log($"GetUriForFile | No provider path found | IllegalArgumentException :'{iae}'", LogType.Error);
            }
            catch (Exception fnfe)
            {
                Briteria.Logger.Logger.Default.Log($"GetUriForFile | Generic exception : '{fnfe}'", LogType.Error);
                // Any other exception is logged and then rethrown to the opener.
                throw;
            }
            // Also the normal result below SDK 24.
            return Android.Net.Uri.FromFile(f);
        }

        /// <summary>
        /// Opens an attachment by its file name's content id without revision tracking. Ids 0, and
        /// any id not tested below, return without opening anything. Every external opener is
        /// called without ids, so no copy is made and no result is requested.
        /// </summary>
        public static async Task OpenFile(Context ctx, DB_Attachment att)
        {
            // A content id of 0 means the name could not be classified, and the method returns at
            // once.
            int contentId = ContentHelper.GetContentIdFromFilename(att.FileName);
            if (contentId == 0) return;
            // Content id 4 goes to the in-app gallery as a one-item list, before any decryption.
            // The FileData is built from the attachment itself.
            if (contentId == 4)
            {
                List<FileData> fileList = new List<FileData>();
                fileList.Add(FileDataHelper.GetFileData(att));
                FileManager.OpenImageGallery(fileList, 0, ctx);
                return;
            }

            string path;
            // A file still pending upload is opened from its own path. Otherwise it is decrypted
            // first, and a failed decryption ends the call quietly.
            if (att.ToUpload)
            {
                path = att.FullFilePath;
            }
            else
            {
                var decryptionResult = await CryptoHelper.DecryptAttachmentAsync(att);
                if (!decryptionResult.Success) return;
                path = decryptionResult.DestinationFile;
            }

            // Content id 3 opens the in-app PDF viewer read-only, with attachment id 0.
            if (contentId == 3)
            {
                FileManager.OpenPDF(path, ctx, 0, true);
                return;
            }
            // Content id 6 is refined from the decrypted file's contents or path through
            // GetDocumentSubContent. A None result opens nothing.
            if (contentId == 6)
            {
                var subContentId = ContentHelper.GetDocumentSubContent(path);
                if (subContentId == FileSubContentType.None) return;

                switch (subContentId)
                {
                    case FileSubContentType.DOC: FileManager.OpenDOC(path, ctx); break;
                    case FileSubContentType.XLS: FileManager.OpenXLS(path, ctx); break;
                    case FileSubContentType.HTML: FileManager.OpenHTML(path, ctx); break;
                    case FileSubContentType.PDF: FileManager.OpenPDF(path, ctx, 0, true); break;
                    case FileSubContentType.Attachment: FileManager.OpenGenericFile(path, ctx); break;
                }

                return;
            }
            // Only these two remaining ids are handled here. Id 7, which OpenFileWithRevision
            // routes to audio, opens nothing in this method.
            var DWG = 2;
            var VIDEO = 5;
            if (contentId == VIDEO)
            {
                FileManager.OpenAVI(path, ctx);
                return;
            }
            if (contentId == DWG)
            {
                FileManager.OpenDWG(path, ctx);
                return;
            }
        }

        /// <summary>
        /// Opens the attachment at position in attachments with revision and result tracking.
        /// Images open as a gallery of the list's images. DOC, XLS and DWG are opened for result
        /// with request code att.Id + 10000 and the current max revision. PDFs open in the in-app
        /// viewer with att.Id and readonlyMode.
        /// </summary>
        public static async Task OpenFileWithRevision(Context ctx, List<DB_Attachment> attachments, int position, AttachmentDbRepoAsync attRepo, bool readonlyMode = false)
        {
            // position is used as an index without a check, so a value outside the list throws.
            DB_Attachment att = attachments[position];
            int contentId = ContentHelper.GetContentIdFromFilename(att.FileName);
            if (contentId == 0) return;
            // Content id 4 builds a gallery of every image attachment in order, always including
            // the selected one.
            if (contentId == 4)
            {
                int positionInList = 0;
                List<FileData> fileList = new List<FileData>();
                // Example: for [image, pdf, image(selected), image], fileList ends up as [image,
                // selected, image] and positionInList is 1.
                for (int i = 0; i < attachments.Count; i++)
                {
                    var attachment = attachments[i];
                    // The selected item is added whatever its type, and its index is the list
                    // count just before it is added.
                    if (i == position)
                    {
                        positionInList = fileList.Count;
                    }
                    else if (!ContentHelper.CheckFilenameContentType(attachment.FileName, 4))
                    {
                        continue;
                    }
                    // Reached for the selected item and for every other attachment whose name
                    // checks as content type 4.
                    fileList.Add(FileDataHelper.GetFileData(attachment));
                }
                // The whole unfiltered list is stored in Globals, so gallery indices do not line
                // up with it when non-image items are present.
                Globals.attachmentList = attachments;
                FileManager.OpenImageGallery(fileList, positionInList, ctx);
                return;
            }

            // As in OpenFile, a pending upload opens from its own path, and a failed decryption
            // returns without opening anything.
            string path = string.Empty;
            if (att.ToUpload)
            {
                path = att.FullFilePath;
            }
            else
            {
                var decryptionResult = await CryptoHelper.DecryptAttachmentAsync(att);
                if (!decryptionResult.Success) return;
                path = decryptionResult.DestinationFile;
            }

            // PDFs use the in-app viewer with the attachment's own Id and the caller's read-only
            // mode, without a revision lookup.
            if (contentId == 3)
            {
                FileManager.OpenPDF(path, ctx, att.Id, readonlyMode);
                return;
            }

            if (contentId == 6)
            {
                // The revision lookup runs before the sub-content check, so it also happens for
                // HTML, PDF and generic files. It throws if the attachment has no parent id.
                var maxRev = await FileManager.GetMaxRevisionAsync(att, attRepo);
                var subContentId = ContentHelper.GetDocumentSubContent(path);
                if (subContentId == FileSubContentType.None) return;
                switch (subContentId)
                {
                    // att.Id + 10000 is both the request code and the positive attachmentId, and
                    // att.AttachmentId acts as attId. A copy is therefore made only when
                    // AttachmentId is positive.
                    case FileSubContentType.DOC: FileManager.OpenDOC(path, ctx, att.Id + 10000, maxRev.Value, att.AttachmentId); break;
                    case FileSubContentType.XLS: FileManager.OpenXLS(path, ctx, att.Id + 10000, maxRev.Value, att.AttachmentId); break;
                    case FileSubContentType.HTML: FileManager.OpenHTML(path, ctx); break;
                    case FileSubContentType.PDF: FileManager.OpenPDF(path, ctx, att.Id, readonlyMode); break;
                    case FileSubContentType.Attachment: FileManager.OpenGenericFile(path, ctx); break;
                }
                return;
            }
            // Ids for the remaining cases. Any id not tested in this method opens nothing.
            var DWG = 2;
            var VOICE = 7;
            var VIDEO = 5;
            if (contentId == VIDEO)
            {
                FileManager.OpenAVI(path, ctx);
                return;
            }
            // Drawings get a revision lookup and the same request code scheme as DOC and XLS.
            if (contentId == DWG)
            {
                var maxRev = await FileManager.GetMaxRevisionAsync(att, attRepo);
                FileManager.OpenDWG(path, ctx, att.Id + 10000, maxRev.Value, att.AttachmentId);
                return;
            }

            // Voice notes play in the in-app audio player, which is started without requesting a
            // result.
            if (contentId == VOICE)
            {
                FileManager.OpenAudio(path, ctx);
                return;
            }
        }

        /// <summary>
        /// Result of a revision lookup: which parent scope was searched and the highest revision
        /// number found there.
        /// </summary>
        internal class MaxRevision
        {
            /// <summary>
            /// Set from the first non-null parent id, checked in the order Ride, Category,
            /// Activity, ScheduledActivity.
            /// </summary>
            public RevisionType Type { get; set; }
            /// <summary>
            /// Starts at 0 and is raised only by a larger parsed suffix, so it stays between 0 and
            /// 999.
            /// </summary>
            public int Value { get; set; }
        }

        /// <summary>
        /// Parent scope of a revision search, with one member for each parent id that
        /// GetMaxRevision checks.
        /// </summary>
        internal enum RevisionType
        {
            Ride = 0,
            Category = 1,
            Activity = 2,
            ScheduledActivity = 3
        }
    }
}
