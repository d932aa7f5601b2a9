/*
 * Starts the test server on a data file and copies its settings into environment variables. It
 * then signs in through the identity service and completes first run with a fixed PIN, so each
 * test begins with a signed-in app. Each start points Phone.HomeFolder at a new folder under the
 * temp path. SampleDataWith and SampleDataChanged write altered copies of the sample JSON for
 * tests that need other data. DisposeAsync removes the same variables and stops the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.FirstRun;
using RenraZo.Mobile.TalveTro.Services.Http;
using RenraZo.Mobile.TalveTro.Services.Identity;
using RenraZo.Mobile.TalveTro.Services.SecureStore;
using RenraZo.Xamarin.Identity;
using RenraZo.Xamarin.Infrastructure;
using TalveTro.StandIn.Server;
using TalveTro.Tests.App;
using Xamarin.Essentials;

namespace TalveTro.Tests.Server
{
    /// <summary>
    /// 003's services as the app joins them, signed in to the stand-in server on a free loopback
    /// port, with a fresh phone.
    /// </summary>
    public sealed class SignedInServices : IAsyncDisposable
    {
        public const string Email = "alex.morgan@example.com";
        public const string Password = "Meter-2024";

        /// <summary>
        /// Discards every reported error; the secure store gets it as its reporter.
        /// </summary>
        private class Errors : IErrorReporter
        {
            public void TrackError(Exception exception) { }
        }

        private RunningServer _server;

        public AppConfiguration Configuration { get; } = new AppConfiguration();
        public SecureStore SecureStore { get; } = new SecureStore(new Errors());

        public static string SampleData =>
            Path.Combine(AppContext.BaseDirectory, "sample-data.json");

        /// <summary>The sample data with the given top-level members replaced.</summary>
        public static string SampleDataWith(string member, string json) =>
            SampleDataChanged(data => data[member] = Newtonsoft.Json.Linq.JToken.Parse(json));

        /// <summary>A changed copy of the sample data, in a file of its own.</summary>
        public static string SampleDataChanged(Action<Newtonsoft.Json.Linq.JObject> change)
        {
            // Each call reads the sample file again, so changes from earlier calls never
            // accumulate. The result goes to a new GUID-named file in the temp folder.
            var data = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(SampleData));
            change(data);
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(file, data.ToString());
            return file;
        }

        public static async Task<SignedInServices> StartAsync(string dataFile = null)
        {
            // A new GUID-named folder on every start, so no state carries over from a previous
            // test.
            Phone.HomeFolder = Path.Combine(Path.GetTempPath(), "talvetro-tests", Guid.NewGuid().ToString("N"));
            var services = new SignedInServices { _server = await StandInServer.StartAsync(dataFile ?? SampleData) };
            // The variables are set before any configuration or service below is created, and
            // DisposeAsync clears the same keys.
            foreach (var setting in services._server.Settings)
                Environment.SetEnvironmentVariable(setting.Key, setting.Value);

            var identityConfiguration = new IdentityConfiguration();
            var identity = new IdentityService(identityConfiguration,
                new IdentityHttpClientFactory(new LoopbackHandlers(), identityConfiguration), services.SecureStore);
            var firstRun = new FirstRunService(identity, services.SecureStore, services.Configuration);
            // An authorization-code sign-in; its redirect URL is handed to first run as the app
            // would receive it.
            await firstRun.HandleRedirectUrl(await SignIn(identityConfiguration));
            // The PIN is assigned before CompleteFirstRun is called.
            firstRun.ConfirmedPin = "1357";
            await firstRun.CompleteFirstRun();
            return services;
        }

        /// <summary>The web sign-in: the form's answer redirects to the app's callback link.</summary>
        public static async Task<string> SignIn(IdentityConfiguration configuration)
        {
            // Redirects are turned off, so the 302 and its Location header come back here instead
            // of being followed.
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var response = await client.PostAsync(configuration.AuthorizeUrl, new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["client_id"] = configuration.ClientId,
                    ["redirect_uri"] = configuration.LoginRedirectUri,
                    ["response_type"] = "code",
                    ["scope"] = configuration.Scope,
                    ["email"] = Email,
                    ["password"] = Password
                }));
                // Only 302 counts as success. Any other status, including 200, throws with the
                // status in the message.
                if (response.StatusCode != HttpStatusCode.Redirect)
                    throw new InvalidOperationException("sign-in refused: " + response.StatusCode);
                return response.Headers.Location.ToString();
            }
        }

        public async ValueTask DisposeAsync()
        {
            // Setting each variable to null removes it, so later tests do not inherit this
            // server's settings.
            foreach (var setting in _server.Settings)
                Environment.SetEnvironmentVariable(setting.Key, null);
            await _server.DisposeAsync();
        }
    }
}
