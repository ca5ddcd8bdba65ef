using System.Reflection;
using Android.Content;
using Java.Lang;
using Android.Graphics;
using Android.Content.Res;
using Android.Net;
using Android.Graphics.Drawables;

namespace Briteria.Common {
    public static class PlatformHelper {
        /// <summary>
        /// Reads a property named Instance by reflection. Returns null when the runtime type has no
        /// such property or its value is not a T.
        /// </summary>
        public static T Cast<T>(this Java.Lang.Object obj) where T: class
        {
            var propertyInfo = obj.GetType().GetProperty ("Instance");
            return propertyInfo == null ? null : propertyInfo.GetValue (obj, null) as T;
        }

        /// <summary>
        /// Splits a packed ARGB int into channels. For example, 0x80FF0000 gives alpha 128, red
        /// 255, green 0 and blue 0.
        /// </summary>
        public static Color GetColorFromInt(int color) {
            Color resColor = new Color(Color.GetRedComponent(color), Color.GetGreenComponent(color), Color.GetBlueComponent(color), Color.GetAlphaComponent(color));
            return resColor;
        }

        /// <summary> 
        /// This method converts dp unit to equivalent device specific value in pixels.  
        ///  
        /// dp--A value in dp(Device independent pixels) unit which we need to convert into pixels 
        /// Context--Context to get resources and device specific display metrics 
        /// return  An int value to represent Pixels equivalent to dp according to device 
        /// </summary> 
        public static int ConvertDpToPixel(this float dp, Context context) {
            float density = context.Resources.DisplayMetrics.Density;
            // Adding 0.5 before the cast rounds to nearest. For example, 3dp at density 1.5 is
            // 4.5, plus 0.5 is 5.0, giving 5px.
            return (int)(dp * density + 0.5f);
        }

        /// <summary>  
        /// This method converts device specific pixels to density independant pixels.  
        ///  
        /// px -- A value in px (pixels) unit which we need to convert into db 
        /// context -- Context to get resources and device specific display metrics 
        /// return   An int value to represent db equivalent to px value.  
        /// </summary> 
        public static int ConvertPixelToDp(float pixel, Context context) {
            float density = context.Resources.DisplayMetrics.Density;
            // The cast truncates. For example, 5px at density 2 is 2.5, giving 2dp.
            return (int)(pixel / density);
        }

        public static Bitmap DecodeSampledBitmapFromResource(Resources res, int resId, int reqWidth, int reqHeight) {
            return DecodeSampledBitmap(null, res, resId, reqWidth, reqHeight);
        }

        public static Bitmap DecodeSampledBitmapFromFile(string imagePath, int reqWidth, int reqHeight) {
            return DecodeSampledBitmap(imagePath, null, 0, reqWidth, reqHeight);
        }

        private static Bitmap DecodeSampledBitmap(string imagePath, Resources res, int resId, int reqWidth, int reqHeight) {
            bool fromFile;

            // A non-blank path is decoded from file. Otherwise both a resources object and a
            // non-zero id are needed, or null is returned without decoding.
            if (!string.IsNullOrWhiteSpace(imagePath)) {
                fromFile = false;
            } else if (res != null && resId != 0) {
                fromFile = true;
            } else
                return null;

            // First decode with inJustDecodeBounds=true to check dimensions
            BitmapFactory.Options options = new BitmapFactory.Options();
            // The bounds pass only fills OutWidth and OutHeight without allocating pixels. The
            // second pass decodes at the chosen sample size.
            options.InJustDecodeBounds = true;
            if (fromFile)
                BitmapFactory.DecodeResource(res, resId, options);
            else
                BitmapFactory.DecodeFile(imagePath, options);

            // Calculate inSampleSize
            options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

            // Decode bitmap with inSampleSize set
            options.InJustDecodeBounds = false;
            if (fromFile)
                return BitmapFactory.DecodeResource(res, resId, options);
            return BitmapFactory.DecodeFile(imagePath, options);
        }

        public static Bitmap DecodeSampledBitmapFromByteArray(byte[] imageData, int reqWidth, int reqHeight) {
            // First decode with inJustDecodeBounds=true to check dimensions
            BitmapFactory.Options options = new BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            // imageData must not be null, since its Length is read before decoding.
            BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);

            // Calculate inSampleSize
            options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

            // Decode bitmap with inSampleSize set
            options.InJustDecodeBounds = false;
            return BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);
        }

        public static Bitmap DecodeSampledBitmapFromUri(Android.Net.Uri imageUri, Context context, int reqWidth, int reqHeight) {
            // First decode with inJustDecodeBounds=true to check dimensions
            BitmapFactory.Options options = new BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            // The stream is opened twice, once for the bounds pass and once for the pixel pass,
            // because each pass reads it from the start.
            using (var boundsStream = context.ContentResolver.OpenInputStream(imageUri))
                BitmapFactory.DecodeStream(boundsStream, null, options);

            // Calculate inSampleSize
            options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

            // Decode bitmap with inSampleSize set
            options.InJustDecodeBounds = false;
            using (var imageStream = context.ContentResolver.OpenInputStream(imageUri))
                return BitmapFactory.DecodeStream(imageStream, null, options);
        }

        private static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight) {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            // An image no larger than the request in both dimensions keeps sample size 1. The
            // requested sizes are expected to be positive.
            if (height > reqHeight || width > reqWidth) {

                // Calculate half of the height and width
                int heightRatio = height / 2;
                int widthRatio = width / 2;

                // Choose the largest power of two as inSampleSize value that keeps
                // both half dimensions larger than or equal to the
                // requested height and width.
                while ((heightRatio / inSampleSize) >= reqHeight
                    && (widthRatio / inSampleSize) >= reqWidth)
                {
                    // Doubles while both halves, divided by the size, still meet the request. For
                    // example, 4000x3000 with a 500x500 request gives halves 2000x1500. Sizes 1
                    // and 2 pass, but 1500/4 is 375, so it stops at 4 and decodes 1000x750.
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }

        public static LayerDrawable CreateCircleIconFromVectorAsset(Context context, Android.Graphics.Color backColor, int vectorResId, float sizedp = 0f) {
            ShapeDrawable shapeDrawable = new ShapeDrawable();
            shapeDrawable.Shape = new Android.Graphics.Drawables.Shapes.OvalShape();
            shapeDrawable.Paint.Color = backColor;
            // With sizedp of zero or less the circle has no intrinsic size and takes whatever
            // bounds it is given.
            if (sizedp > 0) {
                int sizepx = ConvertDpToPixel(sizedp, context);
                shapeDrawable.SetIntrinsicWidth(sizepx);
                shapeDrawable.SetIntrinsicHeight(sizepx);
            }
            AndroidX.VectorDrawable.Graphics.Drawable.VectorDrawableCompat vectorDraw = AndroidX.VectorDrawable.Graphics.Drawable.VectorDrawableCompat.Create(context.Resources, vectorResId, context.Theme);
            // The circle is layer 0 and the vector icon is layer 1; the inset below targets index
            // 1.
            LayerDrawable retLayer = new LayerDrawable(new Drawable[] { shapeDrawable, vectorDraw });
            if (sizedp > 0) {
                // Insets the icon by a fifth of the size on each side. For example, a 40dp circle
                // leaves 8dp margins, so the icon spans 24dp.
                int marginpx = ConvertDpToPixel((sizedp / 5f), context);
                retLayer.SetLayerInset(1, marginpx, marginpx, marginpx, marginpx);
            }
            return retLayer;
        }
    }
}
