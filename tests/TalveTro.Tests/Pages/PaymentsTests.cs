using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Autofac;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Pages.Payments;
using TalveTro.Tests.App;
using TalveTro.Tests.Server;
using Xunit;
using static RenraZo.Mobile.TalveTro.Framework.Culture;

namespace TalveTro.Tests.Pages
{
    public class PaymentsTests
    {
        [Fact]
        public async Task PaymentsAreGroupedByMonthNewestFirst()
        {
            await using var services = await SignedInServices.StartAsync();
            var container = AppContainer.Build(TabsPlatform.Register);
            var accounts = await AppContainer.LoadSites(container);
            accounts.SiteSelected("S-100234");
            var page = container.Resolve<PaymentsPageModel>();
            var loaded = AppContainer.Next(page.WhenAnyValue(x => x.LoadedHistory).Where(x => x));

            await page.OnViewAppearing();
            await loaded;

            var months = page.PaymentHistories.Select(g => DateTime.ParseExact(g.PaymentDate, "MMMM yyyy", GarrilixCulture)).ToList();
            Assert.True(months.Count > 1);
            Assert.Equal(months.OrderByDescending(m => m).Distinct(), months);
            Assert.All(page.PaymentHistories, group => Assert.All(group.Payments, payment =>
                Assert.Equal(group.PaymentDate, DateTime.ParseExact(payment.PaymentDate, "dd MMM yyyy", GarrilixCulture).ToString("MMMM yyyy", GarrilixCulture))));
            // The card payment shares its month with both accounts' Direct Debits.
            Assert.Contains(page.PaymentHistories, group => group.Payments.Count == 3);
        }
    }
}
