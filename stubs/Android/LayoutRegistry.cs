// Stand-in only, not an Android API: finds the app's resources (layout/, menu/, values/ strings) for the ids of its Resource class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    /// <summary>
    /// The host registers the app's Resource class and Resources folder once: a constant
    /// Resource.Layout.X (or Menu.X) then means the file layout/X.xml (or menu/X.xml; .axml too, any case),
    /// Resource.Id.X is the id a layout gives with android:id="@+id/X", and Resource.String.X is
    /// the &lt;string name="X"&gt; of values/*.xml. An @+id name with no constant gets a fresh id.
    /// </summary>
    public static class LayoutRegistry
    {
        private static readonly Dictionary<(string kind, string name), int> _ids = new Dictionary<(string, string), int>();
        private static readonly Dictionary<int, (string kind, string name)> _names = new Dictionary<int, (string, string)>();
        private static readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
        private static readonly List<string> _directories = new List<string>();
        private static Dictionary<string, Type> _viewTypes;
        private static Assembly _viewTypesApp;
        private static int _nextId = 0x7f0f8000;

        public static void Register(Type resourceClass, string resourcesDirectory)
        {
            _directories.Insert(0, resourcesDirectory);
            foreach (var kind in resourceClass.GetNestedTypes())
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    Add(kind.Name.ToLowerInvariant(), field.Name, (int)field.GetValue(null));

            // Only the unqualified values folder is read, so configuration folders such as
            // values-fr or values-land are ignored, unlike Android.
            var values = Path.Combine(resourcesDirectory, "values");
            if (Directory.Exists(values))
                foreach (var file in Directory.GetFiles(values, "*.xml"))
                    foreach (var element in XDocument.Load(file).Root.Elements("string"))
                        _strings[(string)element.Attribute("name")] = element.Value;
        }

        /// <summary>The id of an "@+id/name" (a Resource.Id constant, or a fresh id).</summary>
        public static int IdOf(string name) => _ids.TryGetValue(("id", name), out var id) ? id : Add("id", name, _nextId++);

        /// <summary>The resource name of an id ("toolbar" for Resource.Id.toolbar), or null.</summary>
        public static string NameOf(int id) => _names.TryGetValue(id, out var entry) ? entry.name : null;

        internal static string GetString(int id) =>
            _names.TryGetValue(id, out var entry) && entry.kind == "string" && _strings.TryGetValue(entry.name, out var text)
                ? text : throw new Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));

        internal static View Inflate(Context context, int layoutId, ViewGroup root, bool attachToRoot)
        {
            var xml = Load("layout", layoutId).Root;
            if (xml.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                    throw new Android.Views.InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(context, xml, root);
                return root;
            }

            var view = Build(context, xml);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }

            return view;
        }

        internal static void InflateMenu(int menuId, MenuImpl menu)
        {
            // Items inside submenus are flattened into this menu, where Android's MenuInflater
            // builds a SubMenu for them.
            foreach (var item in Load("menu", menuId).Root.Descendants().Where(e => e.Name.LocalName == "item"))
            {
                menu.Items.Add(new MenuItemImpl
                {
                    ItemId = Id(Attr(item, "id")),
                    TitleFormatted = Text(Attr(item, "title")),
                    IsVisible = Attr(item, "visible") != "false",
                    IsEnabled = Attr(item, "enabled") != "false",
                    IsChecked = Attr(item, "checked") == "true",
                });
            }
        }

        private static int Add(string kind, string name, int id)
        {
            _ids[(kind, name)] = id;
            _names[id] = (kind, name);
            return id;
        }

        private static XDocument Load(string kind, int id)
        {
            if (_names.TryGetValue(id, out var entry) && entry.kind == kind)
            {
                foreach (var directory in _directories.Select(d => Path.Combine(d, kind)).Where(Directory.Exists))
                {
                    var file = Directory.GetFiles(directory).FirstOrDefault(f =>
                        string.Equals(Path.GetFileNameWithoutExtension(f), entry.name, StringComparison.OrdinalIgnoreCase)
                        && (f.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".axml", StringComparison.OrdinalIgnoreCase)));
                    if (file != null)
                        return XDocument.Load(file);
                }
            }

            throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " (" + kind + "/" + (entry.name ?? "?") + ")");
        }

        private static View Build(Context context, XElement xml)
        {
            View view;
            if (xml.Name.LocalName == "include")
            {
                var layout = Attr(xml, "layout");
                view = Inflate(context, Named("layout", layout), null, false);
            }
            else
            {
                view = (View)Activator.CreateInstance(ViewType(context, xml), context);
                if (view is ViewGroup group)
                    AddChildren(context, xml, group);
            }

            // Only id, visibility, text, title and menu are applied; Android applies every
            // attribute the view supports.
            if (Attr(xml, "id") is string id)
                view.Id = Id(id);
            if (Attr(xml, "visibility") is string visibility)
                view.Visibility = Enum.Parse<ViewStates>(visibility, true);
            if (view is TextView text && Attr(xml, "text") is string value)
                text.Text = Text(value);
            if (view is AndroidX.AppCompat.Widget.Toolbar toolbar && Attr(xml, "title") is string title)
                toolbar.Title = Text(title);
            if (view is Google.Android.Material.Navigation.NavigationBarView bar && Attr(xml, "menu") is string menu)
                bar.InflateMenu(Named("menu", menu));
            return view;
        }

        private static void AddChildren(Context context, XElement xml, ViewGroup group)
        {
            foreach (var child in xml.Elements())
            {
                if (child.Name.LocalName == "merge")
                    AddChildren(context, child, group);
                else
                    group.AddView(Build(context, child));
            }
        }

        /// <summary>A tag names a class by its Java name ([Register]), its .NET name (any case), or a short android.widget/android.view name.</summary>
        private static Type ViewType(Context context, XElement xml)
        {
            if (_viewTypes == null || _viewTypesApp != DeviceOs.AppAssembly)
            {
                _viewTypesApp = DeviceOs.AppAssembly;
                _viewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                foreach (var type in new[] { typeof(View).Assembly, DeviceOs.AppAssembly }.Where(a => a != null).SelectMany(a => a.GetTypes())
                             .Where(t => t.IsSubclassOf(typeof(View)) && !t.IsAbstract))
                {
                    _viewTypes[type.FullName] = type;
                    if (type.GetCustomAttribute<RegisterAttribute>(false) is RegisterAttribute register)
                        _viewTypes[register.Name.Replace('/', '.')] = type;
                }
            }

            var tag = xml.Name.LocalName;
            var found = _viewTypes.TryGetValue(tag, out var viewType) || _viewTypes.TryGetValue("android.widget." + tag, out viewType)
                || _viewTypes.TryGetValue("android.view." + tag, out viewType);
            // An unknown tag becomes a FrameLayout (with children) or a plain View, where
            // Android's inflater throws an InflateException.
            if (!found)
                return xml.HasElements ? typeof(FrameLayout) : typeof(View);
            // AppCompat inflates the plain widgets as their AppCompat versions.
            if (viewType == typeof(TextView) && context is AndroidX.AppCompat.App.AppCompatActivity)
                return typeof(AndroidX.AppCompat.Widget.AppCompatTextView);
            return viewType;
        }

        private static int Named(string kind, string reference)
        {
            var name = reference.Substring(reference.IndexOf('/') + 1);
            var match = _ids.Where(p => p.Key.kind == kind && string.Equals(p.Key.name, name, StringComparison.OrdinalIgnoreCase)).ToList();
            return match.Count > 0 ? match[0].Value : throw new Resources.NotFoundException("No Resource." + kind + " constant for " + reference);
        }

        private static string Attr(XElement xml, string name) => xml.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;

        private static int Id(string value)
        {
            var name = value.Substring(value.IndexOf('/') + 1);
            return value.StartsWith("@android:id/")
                ? (int)typeof(Android.Resource.Id).GetFields().First(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)).GetValue(null)
                : IdOf(name);
        }

        private static string Text(string value) =>
            value != null && value.StartsWith("@string/") && _strings.TryGetValue(value.Substring(8), out var text) ? text : value;
    }
}

namespace Android.Views
{
    public class InflateException : Java.Lang.Throwable
    {
        public InflateException(string message) : base(message)
        {
        }
    }
}
