/*
 * Declares an empty class with no data, so only its type distinguishes it.
 */
namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    public class UsageDataAvailable
    {
    }
}
