/*
 * Checks the site and account state that AppContainer.LoadSites builds against a server started
 * signed in by SignedInServices. The first test checks how sites are sorted into the status
 * caches, and that no site is chosen when there are several. The second checks that SiteSelected
 * fills the accounts and energy usage, and that the choice survives into a freshly built
 * container. Each test disposes its server through await using.
 */
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Autofac;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using TalveTro.Tests.Server;
using Xunit;

namespace TalveTro.Tests.App
{
    public class AccountsServiceTests
    {
        [Fact]
        public async Task SitesAreSortedByTheirAccountsAndMoveAndNoneIsChosenForTheUser()
        {
            await using var services = await SignedInServices.StartAsync();

            var accounts = await AppContainer.LoadSites(AppContainer.Build());

            Assert.Equal(new[] { "S-100234" }, accounts.CustomerActiveSitesCache.Keys);
            Assert.Equal(new[] { "S-100587" }, accounts.CustomerMigrationInProgressSitesCache.Keys);
            Assert.Empty(accounts.CustomerMigratedSitesCache.Keys);
            Assert.Equal(new[] { "S-099120" }, accounts.CustomerInactiveSitesCache.Keys);
            Assert.Null(accounts.SelectedSite);
            Assert.Equal(SitesStatus.MultipleSites, accounts.CategorizeSiteStatus());
        }

        [Fact]
        public async Task AChosenSiteResetsTheSiteDataAndIsChosenAgainOnTheNextStart()
        {
            await using var services = await SignedInServices.StartAsync();
            var container = AppContainer.Build();
            var accounts = await AppContainer.LoadSites(container);
            // The Next call is made before SiteSelected and only awaited after it, so the
            // assertions below wait on the reset of site data.
            var reset = AppContainer.Next(container.Resolve<ICacheController>().ResetSiteDataNotifications);

            accounts.SiteSelected("S-100234");

            await reset;
            Assert.Equal(new[] { "810000123456", "820000123457" }, accounts.Accounts);
            Assert.Equal(EnergyUsageTypes.Both, accounts.EnergyUsage);
            // Building and loading a second container stands for the next app start. Getting
            // S-100234 back shows that the choice outlived the first container.
            Assert.Equal("S-100234", (await AppContainer.LoadSites(AppContainer.Build())).SelectedSite.SiteId);
        }
    }
}
