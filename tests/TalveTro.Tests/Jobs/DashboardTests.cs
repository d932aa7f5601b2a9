using System.Linq;
using System.Threading.Tasks;
using TalveTro.Device;
using Xunit;

namespace TalveTro.Tests.Jobs
{
    public class DashboardTests
    {
        private const string Gas = "810000123456";
        private const string Electricity = "820000123457";

        /// <summary>The screen once it shows the text, looked at again while the app is still busy.</summary>
        private static string Until(DeviceHost phone, params string[] texts)
        {
            var screen = phone.Screen();
            for (var i = 0; i < 20 && !texts.Any(screen.Contains); i++)
                screen = phone.Run("screen");
            return screen;
        }

        private static async Task<DeviceHost> AtHomeSiteAsync()
        {
            var phone = await DeviceHost.StartAsync();
            Until(phone, "<Log in>");
            phone.FirstRun();
            // The site list opens unless the app already shows a site; another site is switched from.
            var screen = Until(phone, "page SiteSelectionPage", "\nHB", "\nEF");
            if (!screen.Contains("page SiteSelectionPage") && !screen.Contains("\nHB3 7QT"))
                screen = phone.Run("tap SWITCH SITE");
            if (screen.Contains("page SiteSelectionPage"))
                phone.Run("tap " + Steps.HomeSite);
            Until(phone, Gas);
            return phone;
        }

        [Fact]
        public async Task BalancesOfTheChosenSiteShowAndRefresh()
        {
            await using var phone = await AtHomeSiteAsync();

            var screen = phone.Run("tap ic_refresh_dashboard");

            Assert.Contains("- Gas | <ic_refresh_dashboard> | £42.17 | Credit | " + Gas, screen);
            Assert.Contains("- Electricity | <ic_refresh_dashboard> | £18.40 | Debit | " + Electricity, screen);
            Assert.Contains("Last updated", screen);
        }

        [Fact]
        public async Task BalanceInformationOpens()
        {
            await using var phone = await AtHomeSiteAsync();

            var popup = phone.Run("tap Balance information");

            Assert.Contains("page BalanceInfo", popup);
            Assert.Contains("since your last online meter reading", popup);
        }

        [Fact]
        public async Task AccountMenuLeadsToBillsAndUsage()
        {
            await using var phone = await AtHomeSiteAsync();

            var menu = phone.Run("tap " + Gas);
            Assert.Contains("Your gas account", menu);
            Assert.Contains("<View tariff details>", menu);
            Assert.Contains("*Bills*", phone.Run("tap View bills"));

            phone.Run("tab Dashboard", "tap " + Electricity);
            Assert.Contains("segments: *Electricity Usage*", phone.Run("tap View usage"));
        }

        [Fact]
        public async Task SwitchSiteListsTheGroupsAndReloadsForTheChosenSite()
        {
            await using var phone = await AtHomeSiteAsync();

            var list = phone.Run("tap SWITCH SITE");
            Assert.Contains("ACCOUNTS MOVING TO OVO", list);
            Assert.Contains("INACTIVE ACCOUNTS", list);

            phone.Run("tap Flat 3, 41 Mill Street, Hollowbrook, HB1 2DL");
            var moving = Until(phone, "Your account is moving");
            Assert.Contains("Flat 3, 41 Mill Street", moving);
            Assert.DoesNotContain(Gas, moving);

            phone.Run("tap SWITCH SITE", "tap " + Steps.HomeSite);
            Assert.Contains("£42.17 | Credit | " + Gas, Until(phone, Gas));
        }

    }
}
