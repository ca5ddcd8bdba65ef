// Stand-in for Xamarin.Controls.SignaturePadView (Xamarin.Controls.SignaturePad, Android): a view with its caption,
// prompt and background image that records the strokes drawn on it (a finger's touches, or LoadStrokes). No rendering:
// GetImage gives a blank image of the signature's size.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Xamarin.Controls
{
    public class SignaturePadView : RelativeLayout
    {
        readonly List<PointF[]> _strokes = new List<PointF[]>();

        public SignaturePadView(Context context) : this(context, null)
        {
        }

        public SignaturePadView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            AddView(BackgroundImageView = new ImageView(context));
            AddView(Caption = new TextView(context));
            AddView(SignaturePrompt = new TextView(context) { Text = "X" });
        }

        public TextView Caption { get; }
        public TextView SignaturePrompt { get; }
        public ImageView BackgroundImageView { get; }
        public Android.Graphics.Color StrokeColor { get; set; }
        public Android.Graphics.Color BackgroundColor { get; set; }

        public bool IsBlank => _strokes.All(s => s.Length == 0);

        public void LoadStrokes(PointF[][] strokes)
        {
            _strokes.AddRange(strokes);
        }

        public void Clear() => _strokes.Clear();

        // A finger on the pad: a touch down starts a stroke, the moves after it draw it on.
        public override bool OnTouchEvent(Android.Views.MotionEvent e)
        {
            var point = new PointF(e.GetX(), e.GetY());
            if (e.Action == Android.Views.MotionEventActions.Down || _strokes.Count == 0)
                _strokes.Add(new[] { point });
            else
                _strokes[_strokes.Count - 1] = _strokes[_strokes.Count - 1].Append(point).ToArray();
            return true;
        }

        public Android.Graphics.Bitmap GetImage(Android.Graphics.Color strokeColor, Android.Graphics.Color fillColor, bool shouldCrop = true)
        {
            var points = _strokes.SelectMany(s => s).ToList();
            int w = points.Count == 0 ? 1 : (int)(points.Max(p => p.X) - (shouldCrop ? points.Min(p => p.X) : 0)) + 1;
            int h = points.Count == 0 ? 1 : (int)(points.Max(p => p.Y) - (shouldCrop ? points.Min(p => p.Y) : 0)) + 1;
            return Android.Graphics.Bitmap.CreateBitmap(w, h, Android.Graphics.Bitmap.Config.Argb8888);
        }
    }
}
