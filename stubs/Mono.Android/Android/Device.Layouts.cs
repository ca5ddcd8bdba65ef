// Stand-in: the resources side of the in-process device (not an Android API): names <-> ids through the app's
// generated Resource class, texts from values/*.xml, and views built from the app's layout XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android
{
    public static partial class Device
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, Dictionary<string, int>> _ids = new Dictionary<string, Dictionary<string, int>>();
        static readonly Dictionary<string, int> _runtimeIds = new Dictionary<string, int>();
        static Dictionary<string, string> _strings;
        static readonly Dictionary<string, Type> _viewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        static Type _mappedClass;

        /// <summary>The names of one kind of resource ("Id", "Layout", "Drawable", ...) with their ids.</summary>
        static Dictionary<string, int> Names(string kind)
        {
            if (_mappedClass != ResourceClass)
            {
                _ids.Clear();
                _runtimeIds.Clear();
                _strings = null;
                _mappedClass = ResourceClass;
            }
            if (!_ids.TryGetValue(kind, out var map))
            {
                map = new Dictionary<string, int>(StringComparer.Ordinal);
                foreach (var f in ResourceClass?.GetNestedType(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static) ?? new FieldInfo[0])
                    if (f.FieldType == typeof(int))
                        map[f.Name] = (int)f.GetValue(null);
                _ids[kind] = map;
            }
            return map;
        }

        /// <summary>The id of a view id name: the Resource class's, or one given at run time to names a layout
        /// declares that the class lacks.</summary>
        public static int IdOf(string name)
        {
            if (Names("Id").TryGetValue(name, out var id) || _runtimeIds.TryGetValue(name, out id))
                return id;
            var framework = typeof(Android.Resource.Id).GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (framework != null)
                return (int)framework.GetValue(null); // android:id/text1, android:id/custom
            // Android gives every @+id name a build-time id in R, whereas here a name the Resource
            // class lacks gets the next number from 0x7f7f0000 when it is first asked for.
            id = 0x7f7f0000 + _runtimeIds.Count;
            _runtimeIds[name] = id;
            return id;
        }

        /// <summary>The name of a view id (null when it has none).</summary>
        public static string IdName(int id)
        {
            if (id == View.NoId || id == 0)
                return null;
            if (id == Android.Resource.Id.Text1)
                return "text1";
            // an id the code gives a view it makes (SetId / Id = n) goes by its number
            return Names("Id").FirstOrDefault(p => p.Value == id).Key ?? _runtimeIds.FirstOrDefault(p => p.Value == id).Key ?? id.ToString();
        }

        internal static (string Type, string Name) ResourceName(int id)
        {
            foreach (var kind in ResourceClass?.GetNestedTypes().Select(t => t.Name) ?? Enumerable.Empty<string>())
            {
                var name = Names(kind).FirstOrDefault(p => p.Value == id).Key;
                if (name != null)
                    return (kind.ToLowerInvariant(), name);
            }
            return (null, null);
        }

        static string NameOf(string kind, int id) => Names(kind).FirstOrDefault(p => p.Value == id).Key;

        /// <summary>A file of the app's Resources/FOLDER/ by resource name (any case, .xml or .axml).</summary>
        static string ResourceFile(string folder, string name)
        {
            if (ResourcesDir == null || name == null)
                return null;
            var dir = Path.Combine(ResourcesDir, folder);
            if (!Directory.Exists(dir))
                return null;
            var files = Directory.GetFiles(dir); // the name's own case first (gen_menu and Gen_Menu are two layouts)
            return files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name)
                ?? files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The strings and colors of values/*.xml, by "string/NAME" and "color/NAME".</summary>
        static Dictionary<string, string> Values()
        {
            if (_strings == null)
            {
                _strings = new Dictionary<string, string>();
                var dir = ResourcesDir == null ? null : Path.Combine(ResourcesDir, "values");
                if (dir != null && Directory.Exists(dir))
                    foreach (var file in Directory.GetFiles(dir, "*.xml"))
                        foreach (var e in XDocument.Load(file).Root.Elements().Where(x => x.Name == "string" || x.Name == "color"))
                            _strings[e.Name.LocalName + "/" + (string)e.Attribute("name")] = e.Value;
            }
            return _strings;
        }

        /// <summary>A color resource as ARGB (#RGB, #RRGGBB or #AARRGGBB; 0 when unknown).</summary>
        internal static int ResourceColor(int id)
        {
            // An unknown color gives 0 here, where Android's getColor throws
            // Resources.NotFoundException.
            if (!Values().TryGetValue("color/" + NameOf("Color", id), out var hex) || !hex.StartsWith("#"))
                return 0;
            hex = hex.Substring(1);
            if (hex.Length == 3)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            return (int)(Convert.ToUInt32(hex, 16) | (hex.Length == 6 ? 0xff000000 : 0));
        }

        internal static string ResourceString(int id)
        {
            var name = NameOf("String", id);
            // An id with no string value gives its name, or null when the id is unknown, where
            // Android's getString throws Resources.NotFoundException.
            return name != null && Values().TryGetValue("string/" + name, out var s) ? s : name;
        }

        /// <summary>A value written in layout XML: @string/x is looked up, other text is literal.</summary>
        static string Value(string text)
        {
            if (text != null && text.StartsWith("@string/"))
                return Values().TryGetValue(text.Substring(1), out var s) ? s : text.Substring(8);
            return text;
        }

        static int RefId(string value)
        {
            if (value == null)
                return View.NoId;
            int slash = value.IndexOf('/');
            return IdOf(slash < 0 ? value : value.Substring(slash + 1));
        }

        internal static IEnumerable<(int Id, string Title)> MenuItems(int menuRes)
        {
            var file = ResourceFile("menu", NameOf("Menu", menuRes)) ?? ResourceFile("layout", NameOf("Layout", menuRes));
            if (file == null)
                yield break;
            foreach (var item in XDocument.Load(file).Descendants("item"))
                yield return (RefId((string)item.Attribute(AndroidNs + "id")), Value((string)item.Attribute(AndroidNs + "title")));
        }

        // ---- inflating ---------------------------------------------------------------------------------------

        internal static View Inflate(Context context, int layout, ViewGroup root, bool attachToRoot)
        {
            View view;
            if (layout == Android.Resource.Layout.SimpleListItemMultipleChoice || layout == Android.Resource.Layout.SimpleListItemSingleChoice)
                view = new CheckBox(context) { Id = Android.Resource.Id.Text1, Clickable = false }; // a CheckedTextView on a phone: the list takes the tap
            else if (layout == Android.Resource.Layout.SimpleSpinnerDropDownItem)
                view = new TextView(context) { Id = Android.Resource.Id.Text1 };
            else
            {
                var name = NameOf("Layout", layout);
                // A missing layout throws InvalidOperationException here, where Android throws
                // Resources.NotFoundException.
                var file = ResourceFile("layout", name)
                    ?? throw new InvalidOperationException("layout " + (name ?? "0x" + layout.ToString("x")) + " not found in " + ResourcesDir);
                var xml = XDocument.Load(file).Root;
                if (xml.Name.LocalName == "merge")
                {
                    // attachToRoot is not checked for <merge/>, and a null root throws
                    // InvalidOperationException, where Android throws InflateException unless a
                    // root is given and attachToRoot is true.
                    if (root == null)
                        throw new InvalidOperationException("<merge/> layout " + name + " needs a root view");
                    foreach (var child in xml.Elements())
                        Build(context, child, root);
                    return root;
                }
                view = Build(context, xml, null);
            }
            // With a root but attachToRoot false, Android gives the view layout params made by the
            // root, whereas here the view keeps the ones Build gave it.
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        /// <summary>Builds the view of one layout element with its children (and adds it to the parent).</summary>
        static View Build(Context context, XElement e, ViewGroup parent)
        {
            if (e.Name.LocalName == "include")
            {
                var file = ResourceFile("layout", ((string)e.Attribute("layout"))?.Split('/').Last());
                var xml = XDocument.Load(file ?? throw new InvalidOperationException("included " + e.Attribute("layout") + " not found")).Root;
                if (xml.Name.LocalName == "merge")
                {
                    foreach (var child in xml.Elements())
                        Build(context, child, parent);
                    return parent;
                }
                var included = Build(context, xml, parent);
                if (e.Attribute(AndroidNs + "id") != null)
                    included.Id = RefId((string)e.Attribute(AndroidNs + "id"));
                if (e.Attribute(AndroidNs + "visibility") != null)
                    included.Visibility = Visibility((string)e.Attribute(AndroidNs + "visibility"));
                return included;
            }
            var attrs = new XmlAttributeSet(e);
            var view = CreateView(context, e, attrs);
            Apply(view, attrs);
            // layout_width and layout_height are not read, so every view gets wrap_content on both
            // sides, unlike Android.
            view.LayoutParameters = view.LayoutParameters ?? new ViewGroup.MarginLayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent); // inflated views have (margin) layout params
            parent?.AddView(view);
            if (view is ViewGroup group)
                foreach (var child in e.Elements())
                    Build(context, child, group);
            return view;
        }

        static View CreateView(Context context, XElement e, IAttributeSet attrs)
        {
            var type = ViewType(e.Name.LocalName);
            if (type == null || type.IsAbstract)
                type = e.HasElements ? typeof(LinearLayout) : e.Attribute(AndroidNs + "text") != null ? typeof(TextView) : typeof(View);
            var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            if (ctor != null)
                return (View)ctor.Invoke(new object[] { context, attrs });
            ctor = type.GetConstructor(new[] { typeof(Context) }) ?? throw new InvalidOperationException(type + " has no (Context) constructor");
            return (View)ctor.Invoke(new object[] { context });
        }

        /// <summary>A layout element's view class: android.widget/android.view short names, or a class name
        /// (app classes first) for custom views.</summary>
        static Type ViewType(string name)
        {
            if (_viewTypes.TryGetValue(name, out var type))
                return type;
            var own = typeof(View).Assembly;
            // A fragment or ViewStub tag gives an empty FrameLayout, where Android creates the
            // fragment's view or a ViewStub that inflates its layout later.
            if (name == "fragment" || name == "ViewStub")
                type = typeof(FrameLayout);
            else if (!name.Contains('.'))
                type = own.GetType("Android.Widget." + name) ?? own.GetType("Android.Views." + name) ?? own.GetType("Android.Webkit." + name);
            else
                type = AppTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
                    ?? AppDomain.CurrentDomain.GetAssemblies().Concat(AppReferences()).Select(a => a.GetType(name, false, true)).FirstOrDefault(t => t != null);
            if (type != null && !typeof(View).IsAssignableFrom(type))
                type = null;
            _viewTypes[name] = type;
            return type;
        }

        /// <summary>The libraries the app references (custom views of plugins), loaded when not yet.</summary>
        static IEnumerable<Assembly> AppReferences()
        {
            foreach (var n in AppAssembly?.GetReferencedAssemblies() ?? new AssemblyName[0])
            {
                Assembly a = null;
                try
                {
                    a = Assembly.Load(n);
                }
                catch (System.IO.IOException)
                {
                }
                if (a != null)
                    yield return a;
            }
        }

        static ViewStates Visibility(string value) => value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;

        /// <summary>
        /// Only the attributes below are applied, whereas Android also applies styles, sizes,
        /// margins, gravity and every other attribute of the layout.
        /// </summary>
        static void Apply(View view, XmlAttributeSet a)
        {
            if (a["id"] != null)
                view.Id = RefId(a["id"]);
            if (a["visibility"] != null)
                view.Visibility = Visibility(a["visibility"]);
            if (a["enabled"] == "false")
                view.Enabled = false;
            if (a["tag"] != null)
                view.Tag = Value(a["tag"]);
            if (view is TextView text)
            {
                if (a["text"] != null)
                    text.Text = Value(a["text"]);
                if (a["hint"] != null)
                    text.Hint = Value(a["hint"]);
            }
            if (view is CompoundButton check && a["checked"] == "true")
                check.Checked = true;
            if (view is LinearLayout linear && a["orientation"] == "vertical")
                linear.Orientation = Orientation.Vertical;
            if (view is ImageView image && a["src"] != null)
                image.SetImageResource(Names("Drawable").TryGetValue(a["src"].Split('/').Last(), out var src) ? src : 0);
        }

        /// <summary>The attributes of a layout element by local name (android: or app: alike).</summary>
        sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
        {
            readonly XElement _e;

            public XmlAttributeSet(XElement e)
            {
                _e = e;
            }

            public string this[string name] => (string)(_e.Attribute(AndroidNs + name) ?? _e.Attributes().FirstOrDefault(x => x.Name.LocalName == name));

            public string GetAttributeValue(string namespaceUri, string name) => namespaceUri == null ? this[name] : (string)_e.Attribute(XName.Get(name, namespaceUri));
        }
    }
}
