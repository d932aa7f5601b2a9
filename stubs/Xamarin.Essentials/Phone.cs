// Stands in for the phone behind Xamarin.Essentials; the device host steers it through Phone (HomeFolder, AppVersion, UiThread, Network, HasTorch, Opening/Opened, ClipboardText, TorchOn).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace Xamarin.Essentials
{
    /// <summary>The device host's side of the phone (not part of Xamarin.Essentials).</summary>
    public static class Phone
    {
        private static readonly List<string> _opened = new List<string>();

        /// <summary>Where preferences.json, securestorage.json and cache/ live. Default: a new temp folder per process.</summary>
        public static string HomeFolder { get; set; } =
            Path.Combine(Path.GetTempPath(), "talvetro-phone-" + Guid.NewGuid().ToString("N"));

        public static string AppVersion { get; set; } = "1.0.0";

        /// <summary>The thread MainThread.IsMainThread answers true on; null means every thread.</summary>
        public static Thread UiThread { get; set; }

        public static NetworkAccess Network { get; set; } = NetworkAccess.Internet;

        /// <summary>False makes the torch calls throw FeatureNotSupportedException.</summary>
        public static bool HasTorch { get; set; } = true;

        public static bool TorchOn { get; internal set; }

        public static string ClipboardText { get; internal set; }

        /// <summary>Raised for each hand-over to another app: "browser:&lt;absolute uri&gt;" or "tel:&lt;number&gt;".</summary>
        public static event Action<string> Opening;

        /// <summary>Every hand-over so far, in order.</summary>
        public static IReadOnlyList<string> Opened
        {
            get { lock (_opened) return _opened.ToArray(); }
        }

        internal static void Open(string target)
        {
            lock (_opened) _opened.Add(target);
            Opening?.Invoke(target);
        }
    }

    /// <summary>A string map kept as one JSON file in Phone.HomeFolder, read again when the folder changes.</summary>
    internal sealed class FileStore
    {
        private readonly string _fileName;
        private string _folder;
        private Dictionary<string, string> _values;

        public FileStore(string fileName) => _fileName = fileName;

        public string Get(string key)
        {
            lock (this)
                return Values().TryGetValue(key, out var value) ? value : null;
        }

        public bool Contains(string key)
        {
            lock (this)
                return Values().ContainsKey(key);
        }

        public void Set(string key, string value)
        {
            lock (this)
            {
                Values()[key] = value;
                Save();
            }
        }

        public bool Remove(string key)
        {
            lock (this)
            {
                var removed = Values().Remove(key);
                Save();
                return removed;
            }
        }

        public void Clear()
        {
            lock (this)
            {
                Values().Clear();
                Save();
            }
        }

        private Dictionary<string, string> Values()
        {
            var folder = Phone.HomeFolder;
            if (_values == null || folder != _folder)
            {
                var path = Path.Combine(folder, _fileName);
                _folder = folder;
                _values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
            }
            return _values;
        }

        private void Save()
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, _fileName),
                JsonSerializer.Serialize(_values, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
