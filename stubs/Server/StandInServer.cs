// Stand-in for the app's back ends (customer info, content, service status, sign-in) on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace TalveTro.StandIn.Server
{
    public static class StandInServer
    {
        public static async Task<RunningServer> StartAsync(string dataFile, int port = 0, string tokensFile = null)
        {
            var data = StandInData.Load(dataFile);
            var state = new ServerState(data, new TokenStore(TimeSpan.FromSeconds(data.TokenLifetimeSeconds), tokensFile));

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ApplicationName = typeof(StandInServer).Assembly.GetName().Name });
            builder.Logging.ClearProviders();
            // The server lives inside a host (tests, device host): that host's Ctrl+C is not the server's.
            builder.Services.AddSingleton<IHostLifetime, EmbeddedLifetime>();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();

            SignInEndpoints.Map(app, state);
            CustomerInfoEndpoints.Map(app, state);
            ContentEndpoints.Map(app, state);

            await app.StartAsync();
            var baseUrl = new Uri(app.Urls.First()).GetLeftPart(UriPartial.Authority) + "/";
            return new RunningServer(app, baseUrl, state);
        }
    }

    /// <summary>
    /// Unlike the default ConsoleLifetime, which hooks Ctrl+C and SIGTERM to stop the application,
    /// this one registers nothing and returns at once from both methods, so those signals do not
    /// stop the app through it.
    /// </summary>
    internal sealed class EmbeddedLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    public class RunningServer : IAsyncDisposable
    {
        private readonly WebApplication _app;

        public string BaseUrl { get; }
        public IDictionary<string, string> Settings { get; }
        // The data the server answers from; a change (under State.Sync) shows in later answers.
        public ServerState State { get; }

        internal RunningServer(WebApplication app, string baseUrl, ServerState state)
        {
            _app = app;
            BaseUrl = baseUrl;
            State = state;
            var client = state.Data.Client;
            Settings = new Dictionary<string, string>
            {
                ["CustomerInfoBaseUrl"] = baseUrl + "customer-info/",
                ["ContentServiceBaseUrl"] = baseUrl + "content/",
                ["ServiceStatusBaseUrl"] = baseUrl,
                ["AuthorizeUrl"] = baseUrl + "connect/authorize",
                ["AccessTokenUrl"] = baseUrl + "connect/token",
                ["UserInfoEndpoint"] = baseUrl + "connect/userinfo",
                ["EndSessionEndpoint"] = baseUrl + "connect/endsession",
                ["LogoutEndpoint"] = baseUrl + "account/logout",
                ["ClientId"] = client?.ClientId,
                ["ClientSecret"] = client?.ClientSecret,
                ["LoginRedirectUri"] = "co.uk.talvetro://callback/login",
                ["ReauthenticateRedirectUri"] = "co.uk.talvetro://callback/reauthenticate",
                ["LogoutCallback"] = "co.uk.talvetro://logout"
            };
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }

    // What the endpoints share; Sync guards the data, which requests change.
    public class ServerState
    {
        public StandInData Data { get; }
        public TokenStore Tokens { get; }
        public object Sync { get; } = new object();

        public ServerState(StandInData data, TokenStore tokens)
        {
            Data = data;
            Tokens = tokens;
        }

        public UserData UserBySub(string sub) => sub == null ? null : Data.Users.FirstOrDefault(u => u.Sub == sub);

        public static IResult Json(object value, int status = 200) =>
            Results.Text(JsonConvert.SerializeObject(value, StandInData.Json), "application/json", null, status);
    }
}
