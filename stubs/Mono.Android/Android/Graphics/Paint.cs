// Stand-in for Android.Graphics.Paint (Mono.Android): drawing attributes, kept as values (no rendering).
namespace Android.Graphics
{
    public class Paint : Java.Lang.Object
    {
        public virtual Color Color { get; set; }
        public bool AntiAlias { get; set; }
        public virtual float TextSize { get; set; }
        internal Style PaintStyle { get; private set; }

        public virtual void SetStyle(Style style) => PaintStyle = style;

        public sealed class Style : Java.Lang.Object
        {
            public static Style Fill { get; } = new Style();
        }
    }
}
