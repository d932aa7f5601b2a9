/*
 * Checks that executing an account's action-sheet command twice in quick succession on the
 * dashboard shows the popup only once. The container gets a browser and tab navigation registered,
 * a site is selected and the dashboard shown, and the test waits for balances before tapping.
 * While the first popup's opening is held pending, the second execution runs and completes.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Autofac;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Navigation;
using RenraZo.Mobile.TalveTro.Pages.Dashboard;
using TalveTro.Droid.Navigation;
using TalveTro.Tests.App;
using TalveTro.Tests.Server;
using Xamarin.Essentials.Interfaces;
using Xunit;

namespace TalveTro.Tests.Pages
{
    public class DashboardTests
    {
        /// <summary>
        /// The site is selected before the dashboard is resolved, and the returned model has
        /// already run OnViewAppearing.
        /// </summary>
        private static async Task<DashboardPageModel> DashboardShown(IContainer container, string siteId)
        {
            (await AppContainer.LoadSites(container)).SiteSelected(siteId);
            var dashboard = container.Resolve<DashboardPageModel>();
            await dashboard.OnViewAppearing();
            return dashboard;
        }

        [Fact]
        public async Task ASecondTapOnAnAccountWhileItsMenuOpensIsIgnored()
        {
            await using var services = await SignedInServices.StartAsync();
            // The menu's page model takes the phone's browser and tabs, which it doesn't use here.
            var container = AppContainer.Build(b =>
            {
                b.RegisterType<BrowserImplementation>().As<IBrowser>();
                b.RegisterType<MainPageNavigation>().As<IMainPageNavigation>();
            });
            var summary = (await DashboardShown(container, "S-100234")).AccountBalanceSummary;
            // AccountBalances is read only after ShowBalances first becomes true.
            await AppContainer.Next(summary.WhenAnyValue(x => x.ShowBalances).Where(shown => shown));
            var popups = container.Resolve<RecordingPopups>();
            var opening = new TaskCompletionSource<bool>();
            // Opening is given a task that stays incomplete until SetResult below, so the first
            // Execute is still in flight when the second one runs.
            popups.Opening = opening.Task;

            var gas = summary.AccountBalances[0];
            var first = gas.ViewActionSheet.Execute().ToTask();
            // The second execution is awaited to its first value before the first is released;
            // afterwards exactly one popup name may have been recorded.
            await AppContainer.Next(gas.ViewActionSheet.Execute());
            opening.SetResult(true);
            await first;

            Assert.Equal(new[] { "AccountActionSelectorPopUp" }, popups.Shown);
        }
    }
}
