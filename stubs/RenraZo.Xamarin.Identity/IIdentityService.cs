// Stand-in for the maker's RenraZo.Xamarin.Identity sign-in service interface.
using System;
using System.Threading.Tasks;

namespace RenraZo.Xamarin.Identity
{
    public interface IIdentityService
    {
        /// <summary>
        /// The browser sign-in page for the given redirect (login or reauthenticate callback).
        /// </summary>
        string CreateAuthorizeUrl(string redirectUri);

        /// <summary>
        /// Exchanges the code in the callback URL for tokens; stores nothing.
        /// </summary>
        Task<UserToken> HandleRedirectUrl(string redirectUri);

        DateTime CalculateAccessTokenExpiry(int expiresIn);

        /// <summary>
        /// The stored access token, or null when none is stored.
        /// </summary>
        Task<string> GetAccessToken();

        /// <summary>
        /// Renews the stored tokens unless they were already renewed since accessToken was read.
        /// </summary>
        Task RenewAccessToken(string accessToken);
    }
}
