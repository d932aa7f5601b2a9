/*
 * Stores identity tokens and local sign-in choices after an identity redirect. HandleRedirectUrl
 * must run first: it exchanges the redirect for a token, keeps it in _token and persists only the
 * IdToken. CompleteFirstRun or CompleteReauthenticate then write the rest of that token to the
 * secure store. The first also saves the chosen local authentication type and PIN, and the second
 * clears the reauthentication flag.
 */
using System;
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Services.Authentication;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Xamarin.Identity;
using RenraZo.Xamarin.Infrastructure.SecureStore;

namespace RenraZo.Mobile.TalveTro.Services.FirstRun
{
    public class FirstRunService : IFirstRunService
    {
        private readonly IIdentityService _identityService;
        private readonly ISecureStore _secureStore;
        private readonly IAppConfiguration _appConfiguration;

        /// <summary>
        /// Shared between HandleRedirectUrl and SetToken; it stays null until a redirect is
        /// handled, so SetToken called earlier dereferences null.
        /// </summary>
        private UserToken _token;

        public FirstRunService(IIdentityService identityService, ISecureStore secureStore, IAppConfiguration appConfiguration)
        {
            _identityService = identityService;
            _secureStore = secureStore;
            _appConfiguration = appConfiguration;
        }

        public string ConfirmedPin { get; set; }
        public LocalAuthenticationType AuthenticationChoice { get; set; }

        public async Task CompleteFirstRun()
        {
            await SetToken();

            await _secureStore.Set("LocalAuthentication", AuthenticationChoice.ToString());
            await _secureStore.Set("Pin", ConfirmedPin);
        }

        public async Task CompleteReauthenticate()
        {
            await SetToken();
            // Cleared only after the tokens are stored, so a failure in SetToken leaves
            // reauthentication still required.
            _appConfiguration.RequiresReauthentication = false;
        }

        public async Task<UserToken> HandleRedirectUrl(string redirectUri)
        {
            _token = await _identityService.HandleRedirectUrl(redirectUri);

            await _secureStore.Set("IdToken", _token.IdToken);

            return _token;
        }

        private async Task SetToken()
        {
            // The relative ExpiresIn is turned into an absolute expiry by the identity service and
            // stored as DateTime ticks, not as the original duration.
            DateTime expiry = _identityService.CalculateAccessTokenExpiry(_token.ExpiresIn);

            await _secureStore.Set("IdToken", _token.IdToken);
            await _secureStore.Set("AccessToken", _token.AccessToken);
            await _secureStore.Set("RefreshToken", _token.RefreshToken);
            await _secureStore.Set("TokenType", _token.TokenType);
            await _secureStore.Set("ExpiresIn", expiry.Ticks.ToString());
        }
    }
}
