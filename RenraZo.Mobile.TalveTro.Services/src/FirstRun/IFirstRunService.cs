/*
 * Contract for the first-run and reauthentication flow. It turns a redirect URI into a UserToken,
 * holds the chosen PIN and local authentication type, and completes either first run or
 * reauthentication.
 */
namespace RenraZo.Mobile.TalveTro.Services.FirstRun
{
    using RenraZo.Xamarin.Identity;
    using System.Threading.Tasks;
    using TalveTro.Services.Authentication;
    
    public interface IFirstRunService
    {
        Task<UserToken> HandleRedirectUrl(string redirectUri);

        string ConfirmedPin { get; set; }

        LocalAuthenticationType AuthenticationChoice { get; set; }
        
        Task CompleteFirstRun();

        Task CompleteReauthenticate();
    }
}
