/*
 * Declares two empty classes with no data, so they differ only by type.
 */
namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    public class ResetUserData
    {
    }

    public class ResetSiteData
    {
    }
}
