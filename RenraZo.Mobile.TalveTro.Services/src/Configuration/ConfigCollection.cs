using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace RenraZo.Mobile.TalveTro.Services.Configuration
{
    /// <summary>
    /// The settings shipped with the app (settings.json, embedded in this assembly). An
    /// environment variable of the same name as a key overrides its value.
    /// </summary>
    public static class ConfigCollection
    {
        private static readonly Lazy<Dictionary<string, string>> Settings =
            new Lazy<Dictionary<string, string>>(Load);

        public static string GetConfigValue(string key)
        {
            var value = Environment.GetEnvironmentVariable(key);
            if (value != null) return value;

            return Settings.Value.TryGetValue(key, out value) ? value : null;
        }

        private static Dictionary<string, string> Load()
        {
            using (var stream = typeof(ConfigCollection).Assembly.GetManifestResourceStream("TalveTro.Services.settings.json"))
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
            }
        }
    }
}
