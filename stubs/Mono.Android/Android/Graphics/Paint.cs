// Stand-in for Android.Graphics.Paint (Mono.Android): drawing attributes, kept as values (no rendering).
namespace Android.Graphics
{
    public class Paint : Java.Lang.Object
    {
        public virtual Color Color { get; set; }
    }
}
