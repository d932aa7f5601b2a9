/*
 * Enumerates five full-screen error kinds, one value per error case.
 */
namespace RenraZo.Mobile.TalveTro.Pages.FullscreenError
{
    public enum FullscreenErrorType
    {
        RetryAccountInfo,
        CallAccountInfo,
        Logout,
        NoSites,
        NoLinkedAccounts
    }
}
