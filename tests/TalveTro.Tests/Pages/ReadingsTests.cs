/*
 * Checks that the meter reading page's submit state follows the reading typed into its single
 * register. Submit is off when the reading is empty or whitespace and on when it is filled.
 * GasReadingPage selects a site and starts waiting on the register cache's notifications before
 * setting the account number. It then awaits that notification and asserts the register list.
 */
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Autofac;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Pages.Readings;
using RenraZo.Mobile.TalveTro.Services.Caches;
using TalveTro.Tests.App;
using TalveTro.Tests.Server;
using Xunit;

namespace TalveTro.Tests.Pages
{
    public class ReadingsTests
    {
        /// <summary>The reading page of the gas account, its one register ("Gas") loaded from the server.</summary>
        private static async Task<SubmitMeterReadingPageModel> GasReadingPage(IContainer container)
        {
            var accounts = await AppContainer.LoadSites(container);
            accounts.SiteSelected("S-100234");
            // The wait starts before AccountNo is assigned, so a notification that follows the
            // assignment is not missed.
            var loaded = AppContainer.Next(container.Resolve<IMeterRegistersCache>().MeterRegistersDataNotifications);
            var page = container.Resolve<SubmitMeterReadingPageModel>();
            page.AccountNo = "810000123456";
            await loaded;
            // Fails at once if the account does not have exactly one register described "Gas".
            Assert.Equal("Gas", page.Registers.Single().Description);
            return page;
        }

        /// <summary>Submit's state follows the registers on the main-thread scheduler, so it is waited for.</summary>
        private static Task CanSubmit(SubmitMeterReadingPageModel page, bool expected) =>
            AppContainer.Next(page.WhenAnyValue(x => x.SubmitMeterReadingCanExecute).Where(canSubmit => canSubmit == expected));

        [Fact]
        public async Task AnEmptyReadingKeepsSubmitDisabledAndAFilledOneEnablesIt()
        {
            await using var services = await SignedInServices.StartAsync();
            var page = await GasReadingPage(AppContainer.Build());

            // Before any reading is entered, submit must be off.
            await CanSubmit(page, false);
            page.Registers[0].Reading = "3700";
            await CanSubmit(page, true);
            // A single space counts as empty, so submit turns off again.
            page.Registers[0].Reading = " ";
            await CanSubmit(page, false);
        }
    }
}
