// Stands in for the Xamarin.Essentials APIs the app calls, over the phone of Phone.cs.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly FileStore _store = new FileStore("preferences.json");

        public static bool ContainsKey(string key) => _store.Contains(key);

        public static void Remove(string key) => _store.Remove(key);

        public static string Get(string key, string defaultValue) => _store.Get(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) =>
            bool.TryParse(_store.Get(key), out var value) ? value : defaultValue;

        public static int Get(string key, int defaultValue) =>
            int.TryParse(_store.Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public static DateTime Get(string key, DateTime defaultValue) =>
            long.TryParse(_store.Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
                ? DateTime.FromBinary(value)
                : defaultValue;

        /// <summary>A null value removes the key.</summary>
        public static void Set(string key, string value)
        {
            if (value == null)
                _store.Remove(key);
            else
                _store.Set(key, value);
        }

        public static void Set(string key, bool value) => _store.Set(key, value.ToString());

        public static void Set(string key, int value) => _store.Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, DateTime value) => _store.Set(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Values are kept as plain text in a JSON file in this stub. Xamarin.Essentials instead
    /// encrypts them with the platform's keystore or keychain.
    /// </summary>
    public static class SecureStorage
    {
        private static readonly FileStore _store = new FileStore("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(_store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            _store.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => _store.Remove(key);

        public static void RemoveAll() => _store.Clear();
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => Phone.AppVersion;
    }

    public static class FileSystem
    {
        public static string CacheDirectory
        {
            get
            {
                var path = Path.Combine(Phone.HomeFolder, "cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => Phone.UiThread == null || Phone.UiThread == Thread.CurrentThread;
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => string.Equals(_name, other._name, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public override string ToString() => _name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Fixed to Android in this stub, whatever machine runs it. Xamarin.Essentials reports the
        /// platform the app actually runs on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri), launchMode);

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            Phone.Open("browser:" + uri.AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            Phone.Open("tel:" + number);
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Phone.ClipboardText = text;
            return Task.CompletedTask;
        }
    }

    public static class Flashlight
    {
        public static Task TurnOnAsync() => Switch(true);

        public static Task TurnOffAsync() => Switch(false);

        private static Task Switch(bool on)
        {
            if (!Phone.HasTorch)
                return Task.FromException(new FeatureNotSupportedException("This device has no torch."));
            Phone.TorchOn = on;
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => Phone.Network;
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }
}
