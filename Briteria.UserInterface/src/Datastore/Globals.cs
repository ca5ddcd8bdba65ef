/*
 * Loads photos from disk as downsampled bitmaps, optionally correcting their orientation first,
 * and stamps text onto them before saving a JPEG copy; it also holds app-wide static state.
 * GetBitmap reads only the image bounds and derives a sample size from ImageLimit through
 * calculateInSampleSize. On Samsung devices it then lets rotateImageIfRequired rewrite the file in
 * place, using the EXIF orientation and rotateImage, and finally decodes the file a second time.
 * WriteTextOnImage builds on GetBitmap, so its output reflects any rotation already written back
 * to the source file. The static fields are plain mutable values shared by whatever code reads
 * them.
 */
using Android.Graphics;
using Android.Gms.Common.Images;
using Android.Media;
using Android.OS;
using Briteria.Logger;
using System;
using System.Collections.Generic;
using System.IO;

namespace Briteria.UserInterface.Datastore
{
    public static class Globals
    {
        /// <summary>
        /// Target bounds for decoding: images larger than 2400 pixels on either side are
        /// subsampled, against a pixel budget of twice 2400 by 2400.
        /// </summary>
        private static readonly Size ImageLimit = new Size(2400, 2400);
        public static bool IsSync = false;
        public static int ActivityDetailFlag = 0;
        public static Dictionary<int, string> GetSelectedTools = new Dictionary<int, string>();
        public static bool IfSignatureExist = false;
        public static bool DownloadFlag = false;
        public static bool DownloadFlagRides = false;
        public static bool saveActivityExecuteChanges = false;

        public static rides.step.def.ActivityDef ActivityDefClass = new rides.step.def.ActivityDef();

        public static string SignatureName;
        public static int scrollY = 0;
        public static DateTime GetLastWriteTime = new DateTime();
        public static int GetMaxRevision = 0;
        public static List<Storage.Entities.DB_Attachment> attachmentList = new List<Storage.Entities.DB_Attachment>();
        public static int attIdForResult = 0;
        /// <summary>
        /// Compared against the device manufacturer after it is uppercased, so only devices
        /// reporting exactly this name get EXIF-based rotation.
        /// </summary>
        public static string ManufacturerSamsung = "SAMSUNG";


        #region Metodi gestione immagini
        /// <summary>
        /// receive image bitmap
        /// </summary>
        public static Bitmap GetBitmap(string path, bool ignoreAutoRotation = false)
        {
            Bitmap bitmap = null;

            // A bounds-only decode fills OutWidth and OutHeight without allocating pixels, so the
            // sample size can be chosen before the real decode.
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            using (FileStream input = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                BitmapFactory.DecodeStream(input, null, options);
                input.Close();
            }

            options.InJustDecodeBounds = false;
            options.InSampleSize = calculateInSampleSize(options, ImageLimit.Width, ImageLimit.Height);
            Logger.Logger.Default.Log("GetBitmap - Scale 1/" + options.InSampleSize, LogType.Info);

            // Rotation rewrites the file itself, so it must run before the second decode for the
            // returned bitmap to be upright; the bounds above were read before that rewrite.
            if (!ignoreAutoRotation)
            {
                rotateImageIfRequired(path);
            }

            // The file is reopened because the first stream was consumed and the file may have
            // been replaced in between; a failed decode yields null here.
            using (FileStream input = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                bitmap = BitmapFactory.DecodeStream(input, null, options);
                input.Close();
            }

            return bitmap;
        }

        /// <summary>
        /// calculate image size
        /// </summary>
        private static int calculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;
            // Example for a 4000x3000 photo: halfHeight rounds 1.25 to 1 and halfWidth rounds 1.67
            // to 2, so the sample size starts at 1. Because 12,000,000 pixels exceed the cap of
            // 11,520,000, the loop raises it to 2, giving 3,000,000 pixels.
            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = (int)System.Math.Round((double)((float)height / (float)reqHeight));
                int halfWidth = (int)System.Math.Round((double)((float)width / (float)reqWidth));

                // Choose the smallest ratio as inSampleSize value, this will guarantee a final image with both dimensions larger 
                // than or equal to the requested height and width.
                inSampleSize = halfHeight < halfWidth ? halfHeight : halfWidth;
                // The loop body is empty: it keeps increasing the sample size until the decoded
                // pixel count fits within twice the requested area.
                for (float totalpixels = width * height, totalReqPixelsCap = reqWidth * reqHeight * 2; totalpixels / (inSampleSize * inSampleSize) > totalReqPixelsCap; inSampleSize++)
                {

                }

            }
            return inSampleSize;
        }

        /// <summary>
        /// rotate image if requred
        /// </summary>
        private static void rotateImageIfRequired(string path)
        {
            try
            {
                string manufacturer = Build.Manufacturer.ToUpperInvariant();
                string device = Build.Device;
                Logger.Logger.Default.Log("Rotate | Image " + path + " | Manufacturer " + manufacturer + " | Device " + device, LogType.Info);
                if (!manufacturer.Equals(ManufacturerSamsung))
                {
                    // Rotation not required
                    return;
                }
                // Decodes at full resolution with default options, because this bitmap is written
                // back over the original file.
                BitmapFactory.Options options = new BitmapFactory.Options();
                Bitmap source = BitmapFactory.DecodeFile(path, options);
                var exif = new ExifInterface(path);
                // A missing tag returns the default 0, which the Undefined case treats as needing
                // no rotation.
                int mOrientation = exif.GetAttributeInt("Orientation", 0);
                Logger.Logger.Default.Log("Photo orientation : " + mOrientation + " -> " + (Orientation)mOrientation + " ");
                // Transpose is handled like Rotate90, FlipVertical like Rotate180 and Transverse
                // like Rotate270. Values with no case, such as FlipHorizontal, leave the bitmap
                // unchanged, but the file is still rewritten below.
                switch (mOrientation)
                {
                    case (int)Orientation.Normal:
                        // No rotation required
                        Logger.Logger.Default.Log("No rotation required");
                        break;
                    case (int)Orientation.Transpose:
                    case (int)Orientation.Rotate90:
                        Logger.Logger.Default.Log("Rotate 90 degree");
                        source = rotateImage(source, 90);
                        break;
                    case (int)Orientation.Rotate180:
                    case (int)Orientation.FlipVertical:
                        Logger.Logger.Default.Log("Rotate 180 degree");
                        source = rotateImage(source, 180);
                        break;
                    case (int)Orientation.Transverse:
                    case (int)Orientation.Rotate270:
                        Logger.Logger.Default.Log("Rotate 270 degree");
                        source = rotateImage(source, 270);
                        break;
                    case (int)Orientation.Undefined:
                        // No rotation required
                        Logger.Logger.Default.Log("No rotation required");
                        break;
                }

                Android.Graphics.Bitmap.CompressFormat compressFormat = Android.Graphics.Bitmap.CompressFormat.Png;

                // get the file extension
                string ext = System.IO.Path.GetExtension(path);

                // The extension check is case-sensitive, so ".JPG" or any other extension keeps
                // the PNG format.
                if (!String.IsNullOrEmpty(ext))
                {
                    // update the compress format type as per the extension type
                    if (ext.Equals(".jpg") || ext.Equals(".jpeg"))
                        compressFormat = Android.Graphics.Bitmap.CompressFormat.Jpeg;
                }

                // override the existing file
                using (FileStream output = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    // Written at quality 100 and full size; FileMode.Create has already truncated
                    // the original file before this write.
                    source.Compress(compressFormat, 100, output);
                    output.Close();
                }
            }
            catch (Exception exc)
            {
                // Errors are logged and swallowed, so GetBitmap carries on with whatever the file
                // holds.
                Logger.Logger.Default.Log("Exception during adjust image orientation. File " + path, exc);
            }
        }

        /// <summary>
        /// rotate image
        /// </summary>
        private static Bitmap rotateImage(Bitmap img, int degree)
        {
            Matrix matrix = new Matrix();
            matrix.PostRotate(degree);
            // Filtering smooths the rotated pixels. The input is recycled, so callers must use
            // only the returned bitmap.
            Bitmap rotatedImg = Bitmap.CreateBitmap(img, 0, 0, img.Width, img.Height, matrix, true);
            img.Recycle();
            return rotatedImg;
        }
        #endregion

        /// <summary>
        /// write text on image
        /// </summary>
        public static void WriteTextOnImage(string text, string user, string latitude, string longitude, string imagePath, Android.Content.Context ctx, string targetDirectory, int parkindex, bool ignoreAutoRotation = false)
        {
            // Copy produces a mutable ARGB_8888 bitmap, because Canvas can only draw onto a
            // mutable one.
            var bitmap = GetBitmap(imagePath, ignoreAutoRotation).Copy(Bitmap.Config.Argb8888, true);
            Paint paint = new Paint();
            paint.Color = Android.Graphics.Color.Red;
            paint.SetStyle(Paint.Style.Fill);
            Canvas canvas = new Canvas(bitmap);
            paint.TextSize = 35;


            // Four lines are drawn in red at 35 px, starting 10 px from the left edge, with
            // baselines 50 px apart from y=50; these positions are fixed regardless of the image
            // size.
            canvas.DrawText(text, 10, 50, paint);
            canvas.DrawText(user, 10, 100, paint);
            canvas.DrawText(latitude, 10, 150, paint);
            canvas.DrawText(longitude, 10, 200, paint);
            // The output keeps the source file name inside targetDirectory. FileMode.Create
            // overwrites any existing file of that name, including the source itself if the
            // directories match.
            using (FileStream file = new FileStream(System.IO.Path.Combine(targetDirectory, System.IO.Path.GetFileName(imagePath)), FileMode.Create))
            {
                // The park configuration's Compress flag selects JPEG quality 30 instead of 95.
                if (!Briteria.Common.App.Global.GetParkConfiguration(parkindex).Compress)
                    bitmap.Compress(Bitmap.CompressFormat.Jpeg, 95, file);
                else
                    bitmap.Compress(Bitmap.CompressFormat.Jpeg, 30, file);

                bitmap.Dispose();
                file.Dispose();
            }
        }
    }

    /// <summary>
    /// Deriving from Java.Lang.Object lets instances be passed to Android APIs that take Java
    /// objects. The folder field holds child entries, so the data forms a tree.
    /// </summary>
    class NavigationInPartsGalleryData : Java.Lang.Object
    {
        public int fileID { get; set; }
        public string fileType { get; set; }
        public string fileName { get; set; }
        public string filePath { get; set; }
        public List<NavigationInPartsGalleryData> folder;

        public NavigationInPartsGalleryData()
        {
            // Starts as an empty list, so folder is non-null after construction.
            folder = new List<NavigationInPartsGalleryData>();
        }
    }
}
