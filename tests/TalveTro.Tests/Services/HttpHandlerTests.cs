/*
 * Exercises the HTTP client factories with FakeHandler as the innermost handler. The tests cover
 * the base URL and headers sent, when a 400 body becomes UnsupportedApiException, and how a 401
 * leads to token renewal. FakeIdentity hands out a fixed token and records renewals.
 * CustomerInfoClient sets the base URL variable before building a client. The service status test
 * checks the request path and the parsed alert.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.Http;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Xamarin.Identity;
using Xunit;

namespace TalveTro.Tests.Services
{
    public class HttpHandlerTests
    {
        /// <summary>
        /// Only GetAccessToken and RenewAccessToken are used, and the other members throw. Token
        /// starts as "old-token" and becomes "new-token" after a successful renewal. RenewedWith
        /// keeps the token the client passed in.
        /// </summary>
        private class FakeIdentity : IIdentityService
        {
            public string Token = "old-token";
            public string RenewedWith;
            public bool RenewalRefused;

            public string CreateAuthorizeUrl(string redirectUri) => throw new NotSupportedException();
            public Task<UserToken> HandleRedirectUrl(string redirectUri) => throw new NotSupportedException();
            public DateTime CalculateAccessTokenExpiry(int expiresIn) => throw new NotSupportedException();
            public Task<string> GetAccessToken() => Task.FromResult(Token);

            public Task RenewAccessToken(string accessToken)
            {
                RenewedWith = accessToken;
                // A refused renewal throws before Token changes, but after RenewedWith is
                // recorded.
                if (RenewalRefused) throw new AccessTokenException("refused");
                Token = "new-token";
                return Task.CompletedTask;
            }
        }

        private static HttpResponseMessage Answer(HttpStatusCode status, string body = "") =>
            new HttpResponseMessage(status) { Content = new StringContent(body) };

        private static (HttpClient, FakeHandler) CustomerInfoClient(FakeHandler handler, FakeIdentity identity)
        {
            // Requests are answered and recorded by the FakeHandler, so this address only shapes
            // the request URI.
            Environment.SetEnvironmentVariable("CustomerInfoBaseUrl", "http://127.0.0.1:9/customer-info/");
            return (new GarrilixHttpClientFactory(handler, new AppConfiguration(), identity).CreateClient(), handler);
        }

        [Fact]
        public async Task CustomerInfoRequestsCarryVersionAndBearer()
        {
            var (client, handler) = CustomerInfoClient(new FakeHandler(_ => Answer(HttpStatusCode.OK)), new FakeIdentity());

            // The relative "sites" resolves against the base URL, whose trailing slash keeps the
            // last segment: …/customer-info/ plus sites gives …/customer-info/sites.
            await client.GetAsync("sites");

            var request = handler.Requests.Single();
            Assert.Equal("http://127.0.0.1:9/customer-info/sites", request.RequestUri.ToString());
            Assert.Equal("v4", request.Headers.GetValues("Api-Version").Single());
            Assert.Equal("Bearer old-token", request.Headers.Authorization.ToString());
        }

        [Fact]
        public async Task UnsupportedVersionIsRaisedOnlyForItsBadRequest()
        {
            // Both answers are 400, so only the body decides. "Unsupported Version v4" throws,
            // while "missing accountIds" comes back as an ordinary 400 response.
            var (client, _) = CustomerInfoClient(new FakeHandler(_ => Answer(HttpStatusCode.BadRequest, "Unsupported Version v4")), new FakeIdentity());
            await Assert.ThrowsAsync<UnsupportedApiException>(() => client.GetAsync("sites"));

            var (other, _) = CustomerInfoClient(new FakeHandler(_ => Answer(HttpStatusCode.BadRequest, "missing accountIds")), new FakeIdentity());
            Assert.Equal(HttpStatusCode.BadRequest, (await other.GetAsync("sites")).StatusCode);
        }

        [Fact]
        public async Task UnauthorizedRenewsTheTokenItSentAndReturnsTheAnswer()
        {
            var identity = new FakeIdentity();
            var (client, handler) = CustomerInfoClient(new FakeHandler(_ => Answer(HttpStatusCode.Unauthorized)), identity);

            // Renewal is called with the token that was sent, the 401 is returned to the caller,
            // and the request is not repeated: one request is recorded.
            var response = await client.GetAsync("sites");

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Equal("old-token", identity.RenewedWith);
            Assert.Single(handler.Requests);
        }

        [Fact]
        public async Task RefusedRenewalBecomesUnauthorizedApiException()
        {
            var identity = new FakeIdentity { RenewalRefused = true };
            var (client, _) = CustomerInfoClient(new FakeHandler(_ => Answer(HttpStatusCode.Unauthorized)), identity);

            // When renewal is refused, the caller gets UnauthorizedApiException instead of the 401
            // response.
            await Assert.ThrowsAsync<UnauthorizedApiException>(() => client.GetAsync("sites"));
        }

        [Fact]
        public async Task ContentServiceRaisesUnsupportedVersion()
        {
            Environment.SetEnvironmentVariable("ContentServiceBaseUrl", "http://127.0.0.1:9/content/");
            var handler = new FakeHandler(_ => Answer(HttpStatusCode.BadRequest, "unsupported version"));
            var client = new ContentServiceHttpFactory(handler, new AppConfiguration()).CreateClient();

            // The content service also treats the lower-case "unsupported version" body as
            // unsupported. Its requests carry Api-Version v1, where customer info requests carry
            // v4.
            await Assert.ThrowsAsync<UnsupportedApiException>(() => client.GetAsync("mobile_app_eol/entry/x"));
            Assert.Equal("v1", handler.Requests.Single().Headers.GetValues("Api-Version").Single());
        }

        [Fact]
        public async Task ServiceStatusAsksForTheServiceByItsStatusName()
        {
            Environment.SetEnvironmentVariable("ServiceStatusBaseUrl", "http://127.0.0.1:9/");
            var handler = new FakeHandler(_ => Answer(HttpStatusCode.OK,
                "{\"alertType\":\"Planned\",\"alertStartDate\":\"2026-01-01T08:00:00Z\",\"alertEndDate\":null}"));
            var query = new ServiceStatusQuery(new ServiceStatusApiClient(new ServiceStatusHttpClientFactory(handler, new AppConfiguration())));

            var status = await query.GetServiceStatus(ServiceName.MobileLogon);

            // The service name becomes the last path segment under servicestatus/alerts/, appended
            // to the base URL.
            Assert.Equal("http://127.0.0.1:9/servicestatus/alerts/PLogNoLogn", handler.Requests.Single().RequestUri.ToString());
            Assert.False(status.IsErrored);
            Assert.Equal("Planned", status.Result.AlertType);
        }
    }
}
