using System.Reactive.Linq;
using System.Threading.Tasks;
using Autofac;
using DynamicData;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using TalveTro.Tests.Server;
using Xunit;

namespace TalveTro.Tests.App
{
    public class CachesTests
    {
        /// <summary>
        /// Loads the sites through the accounts service and selects one, so caches resolved from
        /// the same container afterwards work against that site.
        /// </summary>
        private static async Task<IAccountsService> SiteChosen(IContainer container, string siteId)
        {
            var accounts = await AppContainer.LoadSites(container);
            accounts.SiteSelected(siteId);
            return accounts;
        }

        [Fact]
        public async Task AlertsRefreshForTheChosenSiteAndAreDroppedWhenAnotherIsChosen()
        {
            await using var services = await SignedInServices.StartAsync();
            var container = AppContainer.Build();
            var accounts = await SiteChosen(container, "S-100234");
            var alerts = container.Resolve<IAlertsCache>();
            // The wait is created before Execute, so the notification from this refresh is the one
            // awaited.
            var available = AppContainer.Next(alerts.AlertDataNotifications);

            await alerts.Refresh.Execute();
            await available;
            Assert.Equal(7, alerts.Alerts.Count);

            // Only a count of zero completes this wait, so choosing the other site must clear all
            // seven alerts.
            var dropped = AppContainer.Next(alerts.Alerts.CountChanged.Where(count => count == 0));
            accounts.SiteSelected("S-100587");

            await dropped;
        }

        [Fact]
        public async Task UsageRefreshesByMonthForTheSmartAccountsAndIsDroppedWhenAnotherSiteIsChosen()
        {
            await using var services = await SignedInServices.StartAsync();
            var container = AppContainer.Build();
            var accounts = await SiteChosen(container, "S-100234");
            var usage = container.Resolve<IUsageCache>();
            var available = AppContainer.Next(usage.UsageDataNotifications);

            await usage.Refresh.Execute(accounts.SmartAccounts);
            await available;
            // The count is only bounded here, between 1 and 13 inclusive.
            Assert.InRange(usage.Usage.Count, 1, 13);

            var dropped = AppContainer.Next(usage.Usage.CountChanged.Where(count => count == 0));
            accounts.SiteSelected("S-100587");

            await dropped;
            // Clearing on a site change also resets the recent-data flag.
            Assert.False(usage.SmartUsageHasReceivedRecentData);
        }
    }
}
