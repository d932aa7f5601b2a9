/*
 * Outcomes that ILocalAuthenticationService.Authenticate can report for one local authentication
 * attempt.
 */
namespace RenraZo.Mobile.TalveTro.Services.Authentication
{
    public enum AuthenticationStatus
    {
        Failed,
        Valid,
        Canceled,
        Fallback
    }
}
