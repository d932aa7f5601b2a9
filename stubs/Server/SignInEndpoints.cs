// Stand-in for the sign-in server: OAuth 2 authorization code flow with opaque tokens.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace TalveTro.StandIn.Server
{
    public static class SignInEndpoints
    {
        public static void Map(WebApplication app, ServerState state)
        {
            app.MapGet("/connect/authorize", (HttpRequest request) =>
            {
                var bad = CheckClient(state, request.Query["client_id"], request.Query["redirect_uri"], request.Query["response_type"]);
                return bad ?? LoginPage(request.Query["client_id"], request.Query["redirect_uri"], request.Query["scope"], request.Query["state"], null);
            });

            app.MapPost("/connect/authorize", async (HttpRequest request) =>
            {
                var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
                string Field(string name) => form?[name].FirstOrDefault() ?? request.Query[name].FirstOrDefault();

                var clientId = Field("client_id");
                var redirectUri = Field("redirect_uri");
                var bad = CheckClient(state, clientId, redirectUri, Field("response_type"));
                if (bad != null) return bad;

                UserData user;
                lock (state.Sync)
                {
                    user = state.Data.FindUserByEmail(Field("email"));
                    if (user == null || user.Password != Field("password")) user = null;
                }

                if (user == null)
                    return LoginPage(clientId, redirectUri, Field("scope"), Field("state"), "Incorrect email or password");

                var location = redirectUri + (redirectUri.Contains('?') ? "&" : "?") + "code=" + Uri.EscapeDataString(state.Tokens.IssueCode(user.Sub, redirectUri));
                if (Field("state") != null) location += "&state=" + Uri.EscapeDataString(Field("state"));
                return Results.Redirect(location);
            });

            app.MapPost("/connect/token", async (HttpRequest request) =>
            {
                if (!ClientAuthenticated(state, request.Headers.Authorization.ToString()))
                    return ServerState.Json(new { error = "invalid_client" }, 401);

                var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
                string sub;
                switch (form?["grant_type"].ToString())
                {
                    case "authorization_code":
                        sub = state.Tokens.RedeemCode(form["code"], form["redirect_uri"]);
                        break;
                    case "refresh_token":
                        sub = state.Tokens.RedeemRefreshToken(form["refresh_token"]);
                        break;
                    default:
                        return ServerState.Json(new { error = "unsupported_grant_type" }, 400);
                }

                if (sub == null) return ServerState.Json(new { error = "invalid_grant" }, 400);
                var tokens = state.Tokens.IssueTokens(sub);
                // The id_token here is an opaque random string from the same generator as the
                // access token, while OpenID Connect requires an id_token to be a signed JWT, so a
                // client cannot read any claims out of it.
                return ServerState.Json(new
                {
                    access_token = tokens.AccessToken,
                    id_token = tokens.IdToken,
                    refresh_token = tokens.RefreshToken,
                    token_type = "Bearer",
                    expires_in = state.Tokens.LifetimeSeconds
                });
            });

            app.MapGet("/connect/userinfo", (HttpRequest request) =>
            {
                var user = state.UserBySub(state.Tokens.UserOfAccessToken(BearerToken(request)));
                if (user == null) return ServerState.Json(new { error = "invalid_token" }, 401);
                lock (state.Sync)
                    return ServerState.Json(new { sub = user.Sub, email = user.Email, name = user.Name });
            });

            app.MapGet("/connect/endsession", (HttpRequest request) => EndSession(state, request));
            app.MapGet("/account/logout", (HttpRequest request) => EndSession(state, request));
        }

        public static string BearerToken(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
        }

        private static IResult EndSession(ServerState state, HttpRequest request)
        {
            var sub = state.Tokens.UserOfIdToken(request.Query["id_token_hint"]) ?? state.Tokens.UserOfAccessToken(BearerToken(request));
            if (sub != null) state.Tokens.EndUserTokens(sub);
            string redirect = request.Query["post_logout_redirect_uri"];
            // Any post_logout_redirect_uri is followed here, and no state is passed back; OpenID
            // Connect RP-initiated logout only redirects to a uri registered for the client and
            // adds the request's state parameter to that redirect.
            return string.IsNullOrEmpty(redirect) ? Results.Content("<html><body><p>You are signed out.</p></body></html>", "text/html") : Results.Redirect(redirect);
        }

        private static IResult CheckClient(ServerState state, string clientId, string redirectUri, string responseType)
        {
            var client = state.Data.Client;
            if (client == null || clientId != client.ClientId) return Results.BadRequest("unknown client_id");
            if (redirectUri == null || !client.RedirectUris.Contains(redirectUri)) return Results.BadRequest("redirect_uri is not one of the client's");
            // An unsupported response_type gets a plain 400 here, while RFC 6749 has a server
            // whose client and redirect uri check out send the browser back to that redirect uri
            // with error=unsupported_response_type.
            if (responseType != "code") return Results.BadRequest("unsupported response_type");
            return null;
        }

        // RFC 6749 Basic client authentication: id and secret are form-url-encoded before base64.
        private static bool ClientAuthenticated(ServerState state, string header)
        {
            if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
            string decoded;
            try
            {
                decoded = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return false;
            }

            var colon = decoded.IndexOf(':');
            if (colon < 0) return false;
            var client = state.Data.Client;
            return client != null && WebUtility.UrlDecode(decoded.Substring(0, colon)) == client.ClientId
                && WebUtility.UrlDecode(decoded.Substring(colon + 1)) == client.ClientSecret;
        }

        private static IResult LoginPage(string clientId, string redirectUri, string scope, string stateValue, string error)
        {
            string Hidden(string name, string value) =>
                value == null ? "" : $"<input type=\"hidden\" name=\"{name}\" value=\"{WebUtility.HtmlEncode(value)}\"/>";

            var html = "<!DOCTYPE html><html><head><title>Sign in</title></head><body><h1>Sign in</h1>"
                + (error == null ? "" : $"<p class=\"error\">{error}</p>")
                + "<form method=\"post\" action=\"/connect/authorize\">"
                + Hidden("client_id", clientId) + Hidden("redirect_uri", redirectUri) + Hidden("response_type", "code")
                + Hidden("scope", scope) + Hidden("state", stateValue)
                + "<label>Email <input type=\"email\" name=\"email\"/></label>"
                + "<label>Password <input type=\"password\" name=\"password\"/></label>"
                + "<button type=\"submit\">Sign in</button></form></body></html>";
            return Results.Content(html, "text/html");
        }
    }
}
