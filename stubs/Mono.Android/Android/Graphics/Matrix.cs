// Stand-in for Android.Graphics.Matrix (Mono.Android): a 3x3 affine transform, computed as on Android.
using System;

namespace Android.Graphics
{
    public class Matrix : Java.Lang.Object
    {
        public const int MscaleX = 0, MskewX = 1, MtransX = 2, MskewY = 3, MscaleY = 4, MtransY = 5;
        readonly float[] _v = new float[9];

        public Matrix()
        {
            Reset();
        }

        /// <summary>True when the transform turns the image by 90 or 270 degrees (width and height swap).</summary>
        internal bool QuarterTurned => Math.Abs(_v[MscaleX]) < 1e-4 && Math.Abs(_v[MskewX]) > 1e-4;

        public virtual void Reset()
        {
            Array.Clear(_v, 0, 9);
            _v[0] = _v[4] = _v[8] = 1;
        }

        public virtual void GetValues(float[] values) => Array.Copy(_v, values, 9);

        public virtual bool PostRotate(float degrees)
        {
            double r = degrees * Math.PI / 180;
            float c = (float)Math.Round(Math.Cos(r), 6), s = (float)Math.Round(Math.Sin(r), 6);
            return Post(c, -s, 0, s, c, 0);
        }

        public virtual bool PostScale(float sx, float sy) => Post(sx, 0, 0, 0, sy, 0);

        public virtual bool PostTranslate(float dx, float dy) => Post(1, 0, dx, 0, 1, dy);

        /// <summary>this = M * this, M the affine [a b c; d e f; 0 0 1].</summary>
        bool Post(float a, float b, float c, float d, float e, float f)
        {
            var v = (float[])_v.Clone();
            for (int col = 0; col < 3; col++)
            {
                _v[col] = a * v[col] + b * v[3 + col] + c * v[6 + col];
                _v[3 + col] = d * v[col] + e * v[3 + col] + f * v[6 + col];
            }
            return true;
        }
    }
}
