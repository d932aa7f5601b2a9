// Stand-in for the sign-in server's grant store: one-time codes and opaque tokens mapped to a user and an expiry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;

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
        private readonly string _file;

        // With a file, the tokens issued outlive the server, as a real sign-in server's do: a later
        // start with the same file still knows them.
        public TokenStore(TimeSpan accessTokenLifetime, string file = null)
        {
            _lifetime = accessTokenLifetime;
            _file = file;
            if (file == null || !File.Exists(file)) return;
            var kept = JsonConvert.DeserializeObject<Dictionary<string, Grant>[]>(File.ReadAllText(file));
            for (var i = 0; i < kept.Length; i++)
                foreach (var grant in kept[i])
                    Tokens[i][grant.Key] = grant.Value;
        }

        private Dictionary<string, Grant>[] Tokens => new[] { _accessTokens, _refreshTokens, _idTokens };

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
            {
                var sub = refreshToken != null && _refreshTokens.Remove(refreshToken, out var grant) ? grant.Sub : null;
                Save();
                return sub;
            }
        }

        public (string AccessToken, string IdToken, string RefreshToken) IssueTokens(string sub)
        {
            lock (_sync)
            {
                // Refresh and id tokens get a MaxValue expiry, so they last until a refresh or
                // EndUserTokens removes them; a real OpenID Connect id_token carries its own exp
                // claim, which this opaque string has no place for.
                var forever = DateTimeOffset.MaxValue;
                var tokens = (Add(_accessTokens, new Grant(sub, null, DateTimeOffset.UtcNow + _lifetime)),
                    Add(_idTokens, new Grant(sub, null, forever)),
                    Add(_refreshTokens, new Grant(sub, null, forever)));
                Save();
                return tokens;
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
                foreach (var store in Tokens)
                foreach (var key in store.Where(p => p.Value.Sub == sub).Select(p => p.Key).ToList())
                    store.Remove(key);
                Save();
            }
        }

        private void Save()
        {
            if (_file != null)
                File.WriteAllText(_file, JsonConvert.SerializeObject(Tokens));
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
