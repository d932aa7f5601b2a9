// Stand-in for the sign-in server's grant store: one-time codes and opaque tokens mapped to a user and an expiry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace TalveTro.StandIn.Server
{
    public class TokenStore
    {
        private readonly object _sync = new object();
        private readonly Dictionary<string, Grant> _codes = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> _accessTokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> _refreshTokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> _idTokens = new Dictionary<string, Grant>();
        private readonly TimeSpan _lifetime;

        public TokenStore(TimeSpan accessTokenLifetime)
        {
            _lifetime = accessTokenLifetime;
        }

        public int LifetimeSeconds => (int)_lifetime.TotalSeconds;

        public string IssueCode(string sub, string redirectUri)
        {
            lock (_sync)
                return Add(_codes, new Grant(sub, redirectUri, DateTimeOffset.UtcNow.AddMinutes(5)));
        }

        // The code works once, for the redirect uri it was issued with.
        public string RedeemCode(string code, string redirectUri)
        {
            lock (_sync)
            {
                if (code == null || !_codes.Remove(code, out var grant)) return null;
                return grant.Expires > DateTimeOffset.UtcNow && grant.RedirectUri == redirectUri ? grant.Sub : null;
            }
        }

        // A refresh token is used up by the refresh that names it; the answer carries a new one.
        public string RedeemRefreshToken(string refreshToken)
        {
            lock (_sync)
                return refreshToken != null && _refreshTokens.Remove(refreshToken, out var grant) ? grant.Sub : null;
        }

        public (string AccessToken, string IdToken, string RefreshToken) IssueTokens(string sub)
        {
            lock (_sync)
            {
                var forever = DateTimeOffset.MaxValue;
                return (Add(_accessTokens, new Grant(sub, null, DateTimeOffset.UtcNow + _lifetime)),
                    Add(_idTokens, new Grant(sub, null, forever)),
                    Add(_refreshTokens, new Grant(sub, null, forever)));
            }
        }

        public string UserOfAccessToken(string accessToken)
        {
            lock (_sync)
                return accessToken != null && _accessTokens.TryGetValue(accessToken, out var grant) && grant.Expires > DateTimeOffset.UtcNow
                    ? grant.Sub
                    : null;
        }

        public string UserOfIdToken(string idToken)
        {
            lock (_sync)
                return idToken != null && _idTokens.TryGetValue(idToken, out var grant) ? grant.Sub : null;
        }

        public void EndUserTokens(string sub)
        {
            lock (_sync)
            {
                foreach (var store in new[] { _accessTokens, _refreshTokens, _idTokens })
                foreach (var key in store.Where(p => p.Value.Sub == sub).Select(p => p.Key).ToList())
                    store.Remove(key);
            }
        }

        private static string Add(Dictionary<string, Grant> store, Grant grant)
        {
            var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            store[token] = grant;
            return token;
        }

        private record Grant(string Sub, string RedirectUri, DateTimeOffset Expires);
    }
}
