/*
 * Reports which local authentication type applies, and runs one attempt that yields an
 * AuthenticationStatus.
 */
namespace RenraZo.Mobile.TalveTro.Services.Authentication
{
    using System.Threading.Tasks;

    public interface ILocalAuthenticationService
    {
        LocalAuthenticationType GetLocalAuthType();

        Task<AuthenticationStatus> Authenticate();
    }
}
