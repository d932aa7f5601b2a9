using System;
using System.Threading.Tasks;
using TalveTro.Device;
using TalveTro.StandIn.Server;
using TalveTro.Tests.Server;
using Xunit;

namespace TalveTro.Tests.Jobs
{
    /// <summary>Moving supplier, the full-screen error, service outage and the unsupported version.</summary>
    public class MigrationTests
    {
        /// <summary>
        /// Address of the default user's site whose account is moving supplier.
        /// </summary>
        private const string MovingSite = "Flat 3, 41 Mill Street, Hollowbrook, HB1 2DL";

        private static void Change(DeviceHost phone, Action<StandInData> change)
        {
            // Holds Sync so the change does not race the server's handling of a request.
            lock (phone.Server.State.Sync)
                change(phone.Server.State.Data);
        }

        /// <summary>
        /// Builds a four-hour outage starting startHours from now. With -1 the outage has been
        /// running for an hour and has three hours left; with 24 it starts a day ahead.
        /// </summary>
        private static ServiceStatusData LogOnOutage(string type, int startHours) => new ServiceStatusData
        {
            ServiceName = "PLogNoLogn",
            AlertType = type,
            AlertStartDate = DateTimeOffset.UtcNow.AddHours(startHours),
            AlertEndDate = DateTimeOffset.UtcNow.AddHours(startHours + 4)
        };

        [Fact]
        public async Task MigrationInProgressCarouselReturnsToTheDashboard()
        {
            await using var phone = await DeviceHost.StartAsync();
            phone.FirstRun();

            // Both commands run in turn: choose the moving site, then open its carousel from the
            // dashboard link.
            var screen = phone.Run("tap " + MovingSite, "tap Find out what's changing");
            Assert.Contains("page MigrationInProgressPage", screen);
            Assert.Contains("Your account is on the move", screen);
            Assert.Contains("handed to browser: https://energy-supplier.example/help/moving-supplier", phone.Run("tap Read about moving supplier"));
            // Three Next taps reach the last slide, which carries the Read more online link.
            screen = phone.Run("back", "tap Next", "tap Next", "tap Next", "tap Read more online");
            Assert.Contains("handed to browser: https://energy-supplier.example/help/moving-supplier", screen);

            // Got it on the last slide closes the carousel and returns to the moving site's
            // dashboard, which no longer has the link.
            screen = phone.Run("back", "tap Next", "tap Next", "tap Next", "tap Got it");

            Assert.Contains("page DashboardPage", screen);
            Assert.Contains("Flat 3, 41 Mill Street", screen);
            Assert.DoesNotContain("Find out what's changing", screen);
        }

        [Fact]
        public async Task GoodbyeForAMovedSite()
        {
            const string MovedSite = "22 Harbour View, Westmere, WM2 5JT";
            await using var phone = await DeviceHost.StartAsync();
            phone.FirstRun("sam.taylor@example.com", "Quiet#Hill7");

            // The second sample user has a site that has already moved, so choosing it opens the
            // goodbye page.
            var screen = phone.Until("tap " + MovedSite, "page GoodbyePage");
            Assert.Contains("page GoodbyePage", screen);
            Assert.Contains("Your account has moved", screen);
            Assert.Contains("handed to browser: https://my.newsupplier.example/request-access", phone.Run("tap Get the new app"));

            // "screen" adds a fresh dump after Find out more, which shows the site list again.
            screen = phone.Run("back", "tap Find out more", "screen");
            Assert.Contains("page SiteSelectionPage", screen);
            // Choosing the moved site again and logging out from the goodbye page ends on the
            // welcome page.
            Assert.Contains("page WelcomePage", phone.Run("tap " + MovedSite, "tap Log out of this app"));
        }

        [Fact]
        public async Task RetryLoadsTheAccountsAfterAFailure()
        {
            await using var phone = await DeviceHost.StartAsync();
            // Sites requests now return 500, so the first run stops at the full-screen error.
            Change(phone, d => d.Users[0].SitesError = 500);

            var screen = phone.FirstRun();
            Assert.Contains("page FullscreenErrorPage", screen);
            Assert.Contains("We couldn't load your account information, please try again.", screen);

            // Clearing the error lets Retry load the sites.
            Change(phone, d => d.Users[0].SitesError = null);
            screen = phone.Run("tap Retry");

            Assert.DoesNotContain("FullscreenErrorPage", screen);
            Assert.Contains("page SiteSelectionPage", screen);
        }

        [Fact]
        public async Task NoSitesOffersOnlyLogOut()
        {
            await using var phone = await DeviceHost.StartAsync();
            // An empty site list leads to the apology page, with log out as the only way on.
            Change(phone, d => d.Users[0].Sites.Clear());

            var screen = phone.FirstRun();
            Assert.Contains("We’re sorry...", screen);

            Assert.Contains("page WelcomePage", phone.Run("tap Log out"));
        }

        [Fact]
        public async Task LogOnOutageHoldsSignInUntilItIsOver()
        {
            await using var phone = await DeviceHost.StartAsync();
            // An unplanned outage that began an hour ago is active when log-in is attempted.
            Change(phone, d => d.ServiceStatus.Add(LogOnOutage("Unplanned", -1)));

            var screen = phone.Run("tap Log in", "tap Accept and continue");
            Assert.Contains("page ServiceOutagePage", screen);
            Assert.Contains("Sorry, you can't manage your energy right now", screen);
            Assert.Contains("We're working hard to fix things.", screen);
            // Sign-in is held back, so the authorize page is not opened.
            Assert.DoesNotContain("handed to browser", screen);
            Assert.Contains("page ServiceOutagePage", phone.Run("tap Refresh the app"));

            Change(phone, d => d.ServiceStatus.RemoveAll(s => s.ServiceName == "PLogNoLogn"));
            screen = phone.Run("tap Refresh the app");

            // With the outage gone, refresh continues to the server's authorize endpoint.
            Assert.Contains("handed to browser: " + phone.Server.BaseUrl + "connect/authorize", screen);
        }

        [Fact]
        public async Task PlannedOutageTextsThenItsPopup()
        {
            await using var phone = await DeviceHost.StartAsync();
            Change(phone, d => d.ServiceStatus.Add(LogOnOutage("Planned", -1)));
            var planned = phone.Run("tap Log in", "tap Accept and continue");
            // An active planned outage shows its own wording on the outage page.
            Assert.Contains("We’re making the app better for you. Work is going on between", planned);

            Change(phone, d =>
            {
                d.ServiceStatus.RemoveAll(s => s.ServiceName == "PLogNoLogn");
                // Replacing it with a planned outage a day ahead lets sign-in go through.
                d.ServiceStatus.Add(LogOnOutage("Planned", 24));
            });
            phone.Run("tap Refresh the app", $"signin {SignedInServices.Email} {SignedInServices.Password}");
            phone.TypePin(Steps.Pin);
            phone.TypePin(Steps.Pin);
            var screen = phone.Run("tap Let's go");

            // The upcoming planned outage is then announced in a popup after sign-in.
            Assert.Contains("PlannedServiceOutagePopup", screen);
        }

        [Fact]
        public async Task UnsupportedVersionShowsTheUpdatePage()
        {
            await using var phone = await DeviceHost.StartAsync();
            // With no versions listed by the server, the app treats its API as unsupported.
            Change(phone, d => d.CustomerInfoVersions.Clear());

            // The update page may appear only after the first run's screens, so the run is waited
            // on until it shows.
            var screen = phone.Until(() => phone.FirstRun(), "Time to update");
            Assert.Contains("page UnsupportedApiPage", screen);
            Assert.Contains("Time to update", screen);

            Assert.Contains("handed to browser: https://energy-supplier.example/app", phone.Run("tap Update the app"));
            Assert.Contains("handed to browser: https://my.energy-supplier.example/", phone.Run("back", "tap Go to your online account"));
        }
    }
}
