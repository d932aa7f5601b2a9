/*
 * Reads on/off feature switches from configuration under the key "Feature" plus the feature name,
 * falling back to the caller's default.
 */
using RenraZo.Mobile.TalveTro.Services.Configuration;

namespace RenraZo.Mobile.TalveTro.Services.FeatureToggles
{
    public class FeatureToggles : IFeatureToggles
    {
        public bool IsEnabled(string feature, bool defaultValue)
        {
            var enabled = bool.TryParse(ConfigCollection.GetConfigValue("Feature" + feature), out var value);

            // A missing or unparsable value such as "yes" returns defaultValue, while "False"
            // returns false even when defaultValue is true.
            return !enabled ? defaultValue : value;
        }
    }
}
