// Stand-in for AndroidX.Fragment.App (Xamarin.AndroidX.Fragment): FragmentActivity's fragment manager; a
// DialogFragment shows its OnCreateView content as a dialog recorded on the screen.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity
    {
        FragmentManager _fm;

        public virtual FragmentManager SupportFragmentManager => _fm ?? (_fm = new FragmentManager(this));
    }

    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }
        public Bundle Arguments { get; set; }
        /// <summary>
        /// Gives null while the fragment is not attached, where AndroidX throws an
        /// IllegalStateException because the fragment has no context.
        /// </summary>
        public Resources Resources => Activity?.Resources;
        public string Tag { get; internal set; }
        public View View { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnDestroy() { }

        internal virtual void Attach(FragmentActivity activity, int containerId, string tag)
        {
            Activity = activity;
            Tag = tag;
            OnCreate(null);
            var container = containerId != 0 ? activity.FindViewById(containerId) as ViewGroup : null;
            View = OnCreateView(activity.LayoutInflater, container, null);
            if (View != null)
                container?.AddView(View);
        }

        internal virtual void Detach()
        {
            (View?.Parent as ViewGroup)?.RemoveView(View);
            OnDestroy();
        }
    }

    public class DialogFragment : Fragment
    {
        public const int StyleNoTitle = 1;
        Dialog _dialog;

        public bool Cancelable { get; set; } = true;
        public Dialog Dialog => _dialog;

        /// <summary>
        /// The body is empty, so the style and theme are ignored; AndroidX keeps them for the
        /// dialog it creates (StyleNoTitle drops the title bar).
        /// </summary>
        public virtual void SetStyle(int style, int theme) { }

        public virtual int Show(FragmentTransaction transaction, string tag)
        {
            transaction.Add(this, tag);
            return transaction.Commit();
        }

        public virtual void Show(FragmentManager manager, string tag)
        {
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual void Dismiss()
        {
            Activity?.SupportFragmentManager.BeginTransaction().Remove(this).Commit();
        }

        internal override void Attach(FragmentActivity activity, int containerId, string tag)
        {
            base.Attach(activity, 0, tag);
            _dialog = new Dialog(activity);
            // Cancelable is read only once, here; AndroidX's setter also updates a dialog that is
            // already showing, but setting it after this point changes nothing.
            _dialog.SetCancelable(Cancelable);
            _dialog.SetContentView(View);
            _dialog.DismissEvent += (s, e) => activity.SupportFragmentManager.Forget(this);
            _dialog.Show();
        }

        internal override void Detach()
        {
            var d = _dialog;
            _dialog = null;
            d?.Dismiss();
            OnDestroy();
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity _activity;
        internal readonly List<(Fragment Fragment, int ContainerId)> Fragments = new List<(Fragment, int)>();

        internal FragmentManager(FragmentActivity activity)
        {
            _activity = activity;
        }

        public virtual FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public virtual Fragment FindFragmentByTag(string tag) => Fragments.FirstOrDefault(f => f.Fragment.Tag == tag).Fragment;
        public virtual Fragment FindFragmentById(int id) => Fragments.FirstOrDefault(f => f.ContainerId == id).Fragment;

        internal void Add(Fragment f, int containerId, string tag)
        {
            Fragments.Add((f, containerId));
            f.Attach(_activity, containerId, tag);
        }

        internal void Remove(Fragment f)
        {
            if (Forget(f))
                f.Detach();
        }

        internal bool Forget(Fragment f) => Fragments.RemoveAll(x => x.Fragment == f) > 0;
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager _manager;
        readonly List<System.Action> _ops = new List<System.Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        public virtual FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);
        public virtual FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);

        public virtual FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            _ops.Add(() => _manager.Add(fragment, containerViewId, tag));
            return this;
        }

        public virtual FragmentTransaction Remove(Fragment fragment)
        {
            _ops.Add(() => _manager.Remove(fragment));
            return this;
        }

        /// <summary>
        /// The name is ignored and nothing goes on a back stack; in AndroidX, Back would later
        /// reverse the transaction.
        /// </summary>
        public virtual FragmentTransaction AddToBackStack(string name) => this;

        public virtual int Commit()
        {
            Android.Device.Post(() => _ops.ForEach(op => op()));
            // Always 0, where AndroidX returns a negative number unless the transaction was added
            // to the back stack.
            return 0;
        }
    }
}

namespace AndroidX.AppCompat.App
{
    // Stand-in for AndroidX.AppCompat.App.AppCompatActivity (Xamarin.AndroidX.AppCompat).
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
    }
}

namespace AndroidX.Core.App
{
    // Stand-in for AndroidX.Core.App.ActivityCompat (Xamarin.AndroidX.Core): the device grants every request.
    public class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            activity.RequestPermissions(permissions, requestCode);
        }
    }
}

namespace AndroidX.Core.Content
{
    // Stand-in for AndroidX.Core.Content.ContextCompat (Xamarin.AndroidX.Core). Partial: the storage side adds
    // its members in its own file.
    public partial class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission)
        {
            return Android.Device.CheckPermission(permission);
        }

        public static int GetColor(Android.Content.Context context, int id)
        {
            return Android.Device.ResourceColor(id);
        }

        public static Android.Graphics.Drawables.Drawable GetDrawable(Android.Content.Context context, int id)
        {
            return context.Resources.GetDrawable(id);
        }
    }
}
