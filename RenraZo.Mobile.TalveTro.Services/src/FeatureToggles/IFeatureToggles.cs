/*
 * Answers whether a named feature is on. Callers pass a default value with each query.
 */
namespace RenraZo.Mobile.TalveTro.Services.FeatureToggles
{
    public interface IFeatureToggles
    {
        bool IsEnabled(string feature, bool defaultValue);
    }
}
