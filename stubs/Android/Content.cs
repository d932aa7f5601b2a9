// Stands in for Android.Content (Context, Intent), Android.Content.PM/Res, Android.Net.Uri, Android.OS, Android.Provider and Android.Graphics.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public AssetManager Assets => DeviceOs.Assets;
        public Resources Resources => DeviceOs.Resources;
        public string PackageName => DeviceOs.PackageName;
        public Context ApplicationContext => DeviceOs.Application;

        public virtual void StartActivity(Intent intent) => DeviceOs.StartActivity(intent, this, null, -1);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public string GetString(int resId) => Resources.GetString(resId);
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearTask = 0x8000,
        NoAnimation = 0x10000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        private Bundle _extras;

        public Intent()
        {
        }

        public Intent(string action) => Action = action;

        public Intent(string action, Android.Net.Uri uri) : this(action) => Data = uri;

        /// <summary>
        /// The package context is ignored and only the class is kept; Android's Intent(Context,
        /// Class) builds a component name from the context's package and the class, while here the
        /// target activity is just the Type in ComponentType. SetClass drops its context the same
        /// way.
        /// </summary>
        public Intent(Context packageContext, System.Type type) => ComponentType = type;

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ICollection<string> Categories { get; } = new List<string>();

        /// <summary>Stand-in for Component: the activity class this intent names, or null for an implicit intent.</summary>
        public System.Type ComponentType { get; set; }

        public Bundle Extras => _extras;

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetClass(Context packageContext, System.Type type) { ComponentType = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, double value) => Put(name, value);
        public Intent PutExtra(string name, Bundle value) => Put(name, value);

        public Intent PutExtras(Bundle extras)
        {
            (_extras ??= new Bundle()).PutAll(extras);
            return this;
        }

        public bool HasExtra(string name) => _extras?.ContainsKey(name) == true;
        public string GetStringExtra(string name) => _extras?.GetString(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => _extras?.Get(name, defaultValue) ?? defaultValue;
        public int GetIntExtra(string name, int defaultValue) => _extras?.Get(name, defaultValue) ?? defaultValue;
        public long GetLongExtra(string name, long defaultValue) => _extras?.Get(name, defaultValue) ?? defaultValue;
        public double GetDoubleExtra(string name, double defaultValue) => _extras?.Get(name, defaultValue) ?? defaultValue;
        public Bundle GetBundleExtra(string name) => _extras?.GetBundle(name);

        private Intent Put(string name, object value)
        {
            (_extras ??= new Bundle()).Set(name, value);
            return this;
        }

        public override string ToString() =>
            "Intent {" + (Action != null ? " act=" + Action : "") + (Data != null ? " dat=" + Data : "") +
            (Type != null ? " typ=" + Type : "") + (ComponentType != null ? " cmp=" + ComponentType.Name : "") +
            (Flags != 0 ? " flg=" + Flags : "") + (_extras != null ? " (has extras)" : "") + " }";
    }

    public interface IDialogInterface
    {
        void Cancel();
        void Dismiss();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        Sensor = 4,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    [Flags]
    public enum ConfigChanges
    {
        Locale = 0x4,
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
    }
}

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        private readonly string _directory;

        internal AssetManager(string directory) => _directory = directory;

        /// <summary>
        /// Reads the file straight from the directory given to the stub, or from a path relative to
        /// the working directory when that is null, instead of from the assets packed into the app.
        /// </summary>
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(_directory ?? "", fileName));
    }

    public sealed class Resources : Java.Lang.Object
    {
        public string GetString(int id) => LayoutRegistry.GetString(id);

        public class NotFoundException : Java.Lang.Throwable
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string _text;
        private readonly System.Uri _uri;

        private Uri(string text)
        {
            _text = text;
            // A relative string gives no System.Uri, so Scheme, Host and Path all read null here,
            // unlike Android, where Uri.parse("a/b").getPath() still returns "a/b".
            System.Uri.TryCreate(text, UriKind.Absolute, out _uri);
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : ""));

        public string Scheme => _uri?.Scheme;
        public string Host => string.IsNullOrEmpty(_uri?.Host) ? null : _uri.Host;
        public string Path => _uri == null ? null : System.Uri.UnescapeDataString(_uri.AbsolutePath);
        public string Query => string.IsNullOrEmpty(_uri?.Query) ? null : System.Uri.UnescapeDataString(_uri.Query.Substring(1));

        public string GetQueryParameter(string key)
        {
            if (string.IsNullOrEmpty(_uri?.Query))
                return null;
            foreach (var pair in _uri.Query.Substring(1).Split('&'))
            {
                var parts = pair.Split('=', 2);
                if (System.Uri.UnescapeDataString(parts[0]) == key)
                    return parts.Length > 1 ? System.Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : "";
            }

            return null;
        }

        public override string ToString() => _text;
    }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public int Size() => _values.Count;
        public bool IsEmpty => _values.Count == 0;
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public ICollection<string> KeySet() => _values.Keys.ToList();
        public void Remove(string key) => _values.Remove(key);
        public void Clear() => _values.Clear();

        public void PutAll(Bundle bundle)
        {
            foreach (var pair in bundle._values)
                _values[pair.Key] = pair.Value;
        }

        public void PutString(string key, string value) => Set(key, value);
        public void PutBoolean(string key, bool value) => Set(key, value);
        public void PutInt(string key, int value) => Set(key, value);
        public void PutLong(string key, long value) => Set(key, value);
        public void PutDouble(string key, double value) => Set(key, value);
        public void PutBundle(string key, Bundle value) => Set(key, value);

        public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;
        public string GetString(string key, string defaultValue) => GetString(key) ?? defaultValue;
        public bool GetBoolean(string key) => Get(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public long GetLong(string key) => Get(key, 0L);
        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);
        public double GetDouble(string key) => Get(key, 0d);
        public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);
        public Bundle GetBundle(string key) => _values.TryGetValue(key, out var v) ? v as Bundle : null;

        internal void Set(string key, object value) => _values[key] = value;

        internal T Get<T>(string key, T defaultValue) => _values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public override string ToString() => "Bundle[" + string.Join(", ", _values.Select(p => p.Key + "=" + p.Value)) + "]";
    }

    /// <summary>There is one looper, the main one: every handler posts to the device's main-thread queue.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();

        public static Looper MyLooper() => DeviceOs.IsMainThread ? MainLooper : null;

        public bool IsCurrentThread => DeviceOs.IsMainThread;
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// Always binds to the main looper, unlike Android's parameterless Handler, which takes the
        /// calling thread's looper and throws on a thread that has none.
        /// </summary>
        public Handler() : this(Looper.MainLooper)
        {
        }

        public Handler(Looper looper) => Looper = looper;

        public Looper Looper { get; }

        public bool Post(Action action)
        {
            // Whatever looper the handler holds, the action goes to the one main-thread queue, and
            // the call reports true every time.
            DeviceOs.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            DeviceOs.PostDelayed(action, TimeSpan.FromMilliseconds(delayMillis));
            return true;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionAppNotificationSettings = "android.settings.APP_NOTIFICATION_SETTINGS";
        public const string ActionSettings = "android.settings.SETTINGS";
    }
}

namespace Android.Graphics
{
    public sealed class Typeface : Java.Lang.Object
    {
        private Typeface(string name) => Name = name;

        public static Typeface Default { get; } = new Typeface("sans-serif");

        /// <summary>Stand-in: the font file or family it was made from.</summary>
        public string Name { get; }

        // Records the asset name: the font files are not shipped with the stand-in.
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path) => new Typeface(path);

        public override string ToString() => Name;
    }

    public struct Color
    {
        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color Transparent => new Color(0, 0, 0, 0);
        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);

        public static Color ParseColor(string colorString)
        {
            // Only hex is parsed, and a missing '#' is accepted; Android also takes color names
            // such as "red" and requires '#'. Invalid input throws FormatException here, not
            // IllegalArgumentException. Any string of at most 7 characters gets full alpha, so
            // "#FFF" gives 0xFF000FFF, where Android rejects it.
            var hex = uint.Parse(colorString.TrimStart('#'), NumberStyles.HexNumber);
            if (colorString.Length <= 7)
                hex |= 0xFF000000;
            return new Color((int)(hex >> 16 & 0xFF), (int)(hex >> 8 & 0xFF), (int)(hex & 0xFF), (int)(hex >> 24));
        }

        public int ToArgb() => A << 24 | R << 16 | G << 8 | B;

        public override string ToString() => "#" + ((uint)ToArgb()).ToString("X8");
    }
}
