// Stand-in for the maker's RenraZo.Xamarin.Identity sign-in service (OAuth 2 authorization-code flow).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenraZo.Xamarin.Infrastructure.Http;
using RenraZo.Xamarin.Infrastructure.SecureStore;
using RenraZo.Xamarin.Infrastructure.Utils;

namespace RenraZo.Xamarin.Identity
{
    /// <summary>
    /// Tokens live in the secure store under the keys the app's first-run service writes; the
    /// expiry is kept there as DateTime ticks.
    /// </summary>
    public class IdentityService : IIdentityService
    {
        private const string AccessTokenKey = "AccessToken";
        private const string RefreshTokenKey = "RefreshToken";
        private const string IdTokenKey = "IdToken";
        private const string TokenTypeKey = "TokenType";
        private const string ExpiresInKey = "ExpiresIn";

        private readonly IIdentityConfiguration _configuration;
        private readonly IIdentityHttpClientFactory _httpClientFactory;
        private readonly ISecureStore _secureStore;
        private readonly SemaphoreSlim _renewLock = new SemaphoreSlim(1, 1);

        private string _state;

        public IdentityService(IIdentityConfiguration configuration, IIdentityHttpClientFactory httpClientFactory, ISecureStore secureStore)
        {
            _configuration = configuration;
            _httpClientFactory = httpClientFactory;
            _secureStore = secureStore;
        }

        public string CreateAuthorizeUrl(string redirectUri)
        {
            _state = Guid.NewGuid().ToString("N");

            return UrlQuery.Append(_configuration.AuthorizeUrl, new Dictionary<string, string>
            {
                ["client_id"] = _configuration.ClientId,
                ["redirect_uri"] = redirectUri,
                ["response_type"] = "code",
                ["scope"] = _configuration.Scope,
                ["state"] = _state
            });
        }

        public async Task<UserToken> HandleRedirectUrl(string redirectUri)
        {
            var query = UrlQuery.Parse(redirectUri);
            if (query.TryGetValue("error", out var error))
                throw new AccessTokenException($"Sign-in failed: {error}");
            if (!query.TryGetValue("code", out var code) || string.IsNullOrEmpty(code))
                throw new AccessTokenException("The sign-in callback carries no code.");
            // Only a state this instance issued is checked.
            if (_state != null && (!query.TryGetValue("state", out var state) || state != _state))
                throw new AccessTokenException("The sign-in callback does not match the request.");

            // The token endpoint wants the redirect the code was issued for, without its query.
            var callback = redirectUri.Split('?', '#')[0];
            var token = await RequestToken(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = code,
                ["redirect_uri"] = callback
            });
            _state = null;
            return token;
        }

        public DateTime CalculateAccessTokenExpiry(int expiresIn)
        {
            return DateTime.UtcNow.AddSeconds(expiresIn);
        }

        public Task<string> GetAccessToken()
        {
            return _secureStore.Get(AccessTokenKey);
        }

        public async Task RenewAccessToken(string accessToken)
        {
            await _renewLock.WaitAsync();
            try
            {
                // A concurrent caller that failed with the same old token finds it already renewed.
                var current = await _secureStore.Get(AccessTokenKey);
                if (!string.IsNullOrEmpty(current) && current != accessToken)
                    return;

                var refreshToken = await _secureStore.Get(RefreshTokenKey);
                if (string.IsNullOrEmpty(refreshToken))
                    throw new MissingAccessTokenException();

                var token = await RequestToken(new Dictionary<string, string>
                {
                    ["grant_type"] = "refresh_token",
                    ["refresh_token"] = refreshToken
                });

                await _secureStore.Set(AccessTokenKey, token.AccessToken);
                if (!string.IsNullOrEmpty(token.RefreshToken))
                    await _secureStore.Set(RefreshTokenKey, token.RefreshToken);
                if (!string.IsNullOrEmpty(token.IdToken))
                    await _secureStore.Set(IdTokenKey, token.IdToken);
                await _secureStore.Set(TokenTypeKey, token.TokenType);
                await _secureStore.Set(ExpiresInKey, CalculateAccessTokenExpiry(token.ExpiresIn).Ticks.ToString());
            }
            finally
            {
                _renewLock.Release();
            }
        }

        /// <summary>
        /// A refused grant becomes AccessTokenException; a network failure is thrown as it is.
        /// </summary>
        private async Task<UserToken> RequestToken(IDictionary<string, string> form)
        {
            var client = _httpClientFactory.CreateClient();
            using var response = await client.PostAsync(_configuration.AccessTokenUrl, new FormUrlEncodedContent(form));
            var body = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
                throw new AccessTokenException($"Token request refused ({(int)response.StatusCode}): {ErrorOf(body)}");

            var token = JsonConvert.DeserializeObject<UserToken>(body);
            if (string.IsNullOrEmpty(token?.AccessToken))
                throw new AccessTokenException("The token response carries no access token.");
            return token;
        }

        private static string ErrorOf(string body)
        {
            try
            {
                return (string)JObject.Parse(body)["error"] ?? body;
            }
            catch (JsonException)
            {
                return body;
            }
        }
    }
}
