using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Pages.Statements;
using TalveTro.Tests.App;
using TalveTro.Tests.Server;
using Xunit;
using static RenraZo.Mobile.TalveTro.Framework.Culture;

namespace TalveTro.Tests.Pages
{
    public class StatementsTests
    {
        /// <summary>The sample data with a gas bill two years older than the others.</summary>
        private static string DataWithAnOldBill() => SignedInServices.SampleDataChanged(data =>
        {
            var gas = (JArray)data["users"][0]["accounts"].First(a => (string)a["accountNo"] == "810000123456")["bills"];
            gas.Add(new JObject { ["billDate"] = "2024-11-10", ["documentId"] = "BL-810000123456-20241110", ["isAnnualSummary"] = false });
        });

        [Fact]
        public async Task BillsAreGroupedByYear()
        {
            await using var services = await SignedInServices.StartAsync(DataWithAnOldBill());
            var container = AppContainer.Build(TabsPlatform.Register);
            var accounts = await AppContainer.LoadSites(container);
            accounts.SiteSelected("S-100234");
            var page = container.Resolve<StatementsPageModel>();
            var loaded = AppContainer.Next(page.WhenAnyValue(x => x.LoadedHistory).Where(x => x));

            await page.OnViewAppearing();
            await loaded;

            var years = page.StatementHistories.Select(g => g.StatementDate).ToList();
            Assert.True(years.Count > 1);
            Assert.Equal(years.Distinct(), years);
            Assert.All(page.StatementHistories, group => Assert.All(group.Statements, bill =>
                Assert.Equal(group.StatementDate, DateTime.ParseExact(bill.StatementDate, "dd MMM yyyy", GarrilixCulture).Year.ToString())));
            Assert.Equal(12, page.StatementHistories.Sum(g => g.Statements.Count));
        }
    }
}
