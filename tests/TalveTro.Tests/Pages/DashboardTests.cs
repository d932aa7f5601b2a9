using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Autofac;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Pages.Dashboard;
using TalveTro.Tests.App;
using TalveTro.Tests.Server;
using Xunit;

namespace TalveTro.Tests.Pages
{
    public class DashboardTests
    {
        private static async Task<DashboardPageModel> DashboardShown(IContainer container, string siteId)
        {
            (await AppContainer.LoadSites(container)).SiteSelected(siteId);
            var dashboard = container.Resolve<DashboardPageModel>();
            await dashboard.OnViewAppearing();
            return dashboard;
        }

        [Fact]
        public async Task EachAlertBecomesACardWithItsActionOnlyWhenItOffersOne()
        {
            await using var services = await SignedInServices.StartAsync();
            var dashboard = await DashboardShown(AppContainer.Build(), "S-100234");

            await AppContainer.Next(dashboard.WhenAnyValue(x => x.ShowSummaries).Where(shown => shown));

            Assert.Equal(new[]
            {
                typeof(SummaryMeterReadingAction), typeof(SummaryBillingAction), typeof(SummaryPayments),
                typeof(SummaryPaymentsAction), typeof(SummaryBillingAction), typeof(SummaryDirectDebitReviewAction), typeof(SummaryTariffAction)
            }, dashboard.Summaries.Select(s => s.GetType()));
        }

        [Fact]
        public async Task EachActiveAccountOfTheSiteShowsItsBalanceAsCreditOrDebit()
        {
            await using var services = await SignedInServices.StartAsync();
            var summary = (await DashboardShown(AppContainer.Build(), "S-100234")).AccountBalanceSummary;

            await AppContainer.Next(summary.WhenAnyValue(x => x.ShowBalances).Where(shown => shown));

            Assert.Equal(new[] { ("Gas", "£42.17", BalanceSummaryDisplayType.Credit), ("Electricity", "£18.40", BalanceSummaryDisplayType.Debit) },
                summary.AccountBalances.Select(b => (b.AccountTypeDisplay, b.Balance, b.BalanceSummaryDisplayType)));
        }
    }
}
