/*
 * Holds a shared key suffix for the meter readings cache.
 */
namespace RenraZo.Mobile.TalveTro.Services
{
    public static class SharedCacheKeys
    {
        public static string ReadingsCacheKeySuffix = "-customer-info/meter-readings";
    }
}
