// Stand-in for Android.Graphics.Drawables.LayerDrawable (Mono.Android): stacked drawables with their insets.
namespace Android.Graphics.Drawables
{
    public class LayerDrawable : Drawable
    {
        readonly Drawable[] _layers;
        readonly int[][] _insets;

        public LayerDrawable(Drawable[] layers)
        {
            _layers = layers;
            _insets = new int[layers.Length][];
        }

        public virtual void SetLayerInset(int index, int l, int t, int r, int b)
        {
            // The insets are only stored; no member here reads them.
            _insets[index] = new[] { l, t, r, b };
        }
    }
}
