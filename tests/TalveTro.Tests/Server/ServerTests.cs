using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Services.Commands;
using RenraZo.Mobile.TalveTro.Services.Http;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xunit;

namespace TalveTro.Tests.Server
{
    public class ServerTests
    {
        private static CustomerSitesQuery Sites(SignedInServices services) =>
            new CustomerSitesQuery(services.Cache, services.CustomerInfo, new SchedulerProvider());

        [Fact]
        public async Task SignedInCustomerSitesLoad()
        {
            await using var services = await SignedInServices.StartAsync();

            var sites = await Sites(services).RefreshSites("sites");

            Assert.Contains(sites, site => site.SiteId == "S-100234"
                && site.Accounts.Select(a => a.ServiceType).OrderBy(t => t).SequenceEqual(new ServiceType?[] { ServiceType.Gas, ServiceType.Electricity }));
        }

        [Fact]
        public async Task RejectedReadingCarriesEachRegistersError()
        {
            await using var services = await SignedInServices.StartAsync();
            var submission = new MeterReadingSubmission
            {
                MeterNumber = "G4A1234567",
                AccountNo = "810000123456",
                SiteId = "S-100234",
                ReadingSubmissionDate = DateTimeOffset.UtcNow,
                Estimated = false,
                MeterReadings = new List<RegisterReading> { new RegisterReading { Description = "Gas", Reading = "1" } },
                SubmissionAttempts = 0
            };

            var rejected = await Assert.ThrowsAsync<CustomerInfoException<MeterReadingResponse>>(
                () => new SubmitMeterReadingCommand(services.CustomerInfo).SubmitMeterReadingsAsync(submission));

            Assert.True(rejected.Result.MeterReadingResult.ValidationError);
            Assert.Equal("Gas", rejected.Result.MeterReadingResult.RegisterValidationErrors.Single().Description);
        }

        [Fact]
        public async Task UnauthorizedAnswerRenewsTheTokenForTheNextCall()
        {
            await using var services = await SignedInServices.StartAsync();
            await services.SecureStore.Set("AccessToken", "expired-token");

            await Assert.ThrowsAsync<CustomerInfoException>(() => Sites(services).RefreshSites("sites").ToTask());

            Assert.NotEqual("expired-token", await services.SecureStore.Get("AccessToken"));
            Assert.NotEmpty(await Sites(services).RefreshSites("sites"));
        }

        [Fact]
        public async Task UnsupportedVersionIsRaisedFromAQuery()
        {
            await using var services = await SignedInServices.StartAsync(SignedInServices.SampleDataWith("customerInfoVersions", "[]"));

            await Assert.ThrowsAsync<UnsupportedApiException>(() => Sites(services).RefreshSites("sites").ToTask());
        }
    }
}
