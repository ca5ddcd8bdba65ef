// Stand-in for Android.Views.LayoutInflater, MenuInflater and the menu interfaces (Mono.Android): layouts and
// menus are read from the app's Resources/ XML by the device (Android.Device).
using System.Collections.Generic;
using Android.Content;
using Java.Lang;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        internal LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public virtual View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            return Device.Inflate(Context, resource, root, attachToRoot);
        }

        public interface IFactory
        {
        }

        public interface IFactory2 : IFactory
        {
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        public virtual void Inflate(int menuRes, IMenu menu)
        {
            foreach (var (id, title) in Device.MenuItems(menuRes))
                menu.Add(0, id, 0, new String(title));
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        int GroupId { get; }
        ICharSequence TitleFormatted { get; }
        IMenuItem SetTitle(ICharSequence title);
    }

    public interface ISubMenu : IMenu
    {
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, ICharSequence title);
        ISubMenu AddSubMenu(int groupId, int itemId, int order, ICharSequence title);
        IMenuItem GetItem(int index);
        int Size();
    }

    public static class IMenuExtensions
    {
        public static IMenuItem Add(this IMenu self, string title) => self.Add(0, 0, 0, new String(title));
        public static IMenuItem Add(this IMenu self, int groupId, int itemId, int order, string title) => self.Add(groupId, itemId, order, new String(title));
        public static ISubMenu AddSubMenu(this IMenu self, string title) => self.AddSubMenu(0, 0, 0, new String(title));
    }

    public static class IMenuItemExtensions
    {
        public static IMenuItem SetTitle(this IMenuItem self, string title) => self.SetTitle(new String(title));
    }

    /// <summary>A menu as a list of items (no rendering).</summary>
    sealed class Menu : Java.Lang.Object, ISubMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public IMenuItem Add(int groupId, int itemId, int order, ICharSequence title)
        {
            // The order argument is ignored, so items stay in insertion order; Android places menu
            // items by their order value.
            var item = new MenuItem { ItemId = itemId, GroupId = groupId, TitleFormatted = title };
            Items.Add(item);
            return item;
        }

        public ISubMenu AddSubMenu(int groupId, int itemId, int order, ICharSequence title)
        {
            Add(groupId, itemId, order, title);
            // The returned submenu is a new empty menu that is not tied to the added item, whereas
            // on Android it is that item's own submenu.
            return new Menu();
        }

        public IMenuItem GetItem(int index) => Items[index];
        public int Size() => Items.Count;
    }

    sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; set; }
        public int GroupId { get; set; }
        public ICharSequence TitleFormatted { get; set; }

        public IMenuItem SetTitle(ICharSequence title)
        {
            TitleFormatted = title;
            return this;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0
    }

    public sealed class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.Views.Animations
{
    public enum RepeatMode
    {
        Restart = 1,
        Reverse = 2
    }

    public abstract class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;
        public virtual int RepeatCount { get; set; }
        public virtual long Duration { get; set; }
        public virtual long StartOffset { get; set; }
        public virtual RepeatMode RepeatMode { get; set; }
    }

    public class AlphaAnimation : Animation
    {
        /// <summary>
        /// The alpha values are dropped and nothing fades, whereas Android's AlphaAnimation
        /// animates between them.
        /// </summary>
        public AlphaAnimation(float fromAlpha, float toAlpha)
        {
        }
    }

    public class RotateAnimation : Animation
    {
        /// <summary>
        /// The angles are dropped and nothing turns, whereas Android's RotateAnimation rotates the
        /// view between them.
        /// </summary>
        public RotateAnimation(float fromDegrees, float toDegrees)
        {
        }
    }
}

namespace Android.OS
{
    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }
}
