/*
 * Covers the dashboard on a simulated phone: balances, info popups, the account menu, switching
 * site, tariffs, alert cards, banners, quicklinks and the missing-account prompt. Most tests start
 * through AtHomeSiteAsync, which signs in and picks the home site from the list. Server data is
 * changed between steps through Change, under the server state's lock, and a pull then makes the
 * app fetch it again. Until is used wherever the wanted text only appears after loading.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RenraZo.Customer.Info.Nswag.Client.V4;
using TalveTro.Device;
using TalveTro.StandIn.Server;
using TalveTro.Tests.Server;
using Xunit;

namespace TalveTro.Tests.Jobs
{
    public class DashboardTests
    {
        /// <summary>
        /// Account numbers of the home site's gas and electricity accounts, used both as expected
        /// text and as tap targets.
        /// </summary>
        private const string Gas = "810000123456";
        private const string Electricity = "820000123457";

        /// <summary>
        /// Signs in with the default user, waits for the site list, then taps the home site until
        /// the gas account number shows, so callers start on a loaded dashboard. The caller
        /// disposes the returned host.
        /// </summary>
        private static async Task<DeviceHost> AtHomeSiteAsync()
        {
            var phone = await DeviceHost.StartAsync();
            phone.FirstRun();
            // Several sites and none chosen: the site list opens.
            phone.Until(phone.Screen, "page SiteSelectionPage");
            phone.Until("tap " + Steps.HomeSite, Gas);
            return phone;
        }

        private static void Change(DeviceHost phone, Action<UserData> change)
        {
            // Holding Sync keeps the change from interleaving with the server's handling of a
            // request. Only the signed-in user's record is changed.
            lock (phone.Server.State.Sync)
                change(phone.Server.State.Data.Users.First(u => u.Email == SignedInServices.Email));
        }

        [Fact]
        public async Task BalancesOfTheChosenSiteShowAndRefresh()
        {
            await using var phone = await AtHomeSiteAsync();

            // Tapping refresh returns the screen after the balances reload, with each account's
            // amount and its credit or debit state.
            var screen = phone.Run("tap ic_refresh_dashboard");

            Assert.Contains("- <Gas £42.17 " + Gas + " Credit>", screen);
            Assert.Contains("- <Electricity £18.40 " + Electricity + " Debit>", screen);
            Assert.Contains("Last updated", screen);
        }

        [Fact]
        public async Task BalanceInformationAndBalanceUnavailablePopupsOpenAndClose()
        {
            await using var phone = await DeviceHost.StartAsync();
            // Signs in as the second sample user rather than the default one.
            phone.FirstRun("sam.taylor@example.com", "Quiet#Hill7");
            // Sam's gas account has no balance yet: its row offers "Learn more".
            var screen = phone.Until("tap 5 Beacon Court, Westmere, WM4 8RS", "Learn more");
            Assert.DoesNotContain("£", screen);

            var popup = phone.Run("tap Learn more");
            Assert.Contains("page BalanceUnavailableInfo", popup);
            Assert.Contains("your balance won't show until your first bill", popup);
            // Close must remove the popup page from the dump.
            Assert.DoesNotContain("page BalanceUnavailableInfo", phone.Run("tap Close"));

            popup = phone.Run("tap Balance information");
            Assert.Contains("since your last online meter reading", popup);
            Assert.DoesNotContain("page BalanceInfo", phone.Run("tap Close"));
        }

        [Fact]
        public async Task AccountMenuLeadsToBillsAndUsage()
        {
            await using var phone = await AtHomeSiteAsync();

            var menu = phone.Run("tap " + Gas);
            Assert.Contains("Your gas account", menu);
            Assert.Contains("<View tariff details>", menu);
            Assert.Contains("*Bills*", phone.Run("tap View bills"));

            // Run takes several commands in turn: back to the dashboard, then open the electricity
            // account's menu.
            phone.Run("tab Dashboard", "tap " + Electricity);
            Assert.Contains("segments: *Electricity Usage*", phone.Run("tap View usage"));
        }

        [Fact]
        public async Task SwitchSiteListsTheGroupsAndReloadsForTheChosenSite()
        {
            await using var phone = await AtHomeSiteAsync();

            var list = phone.Run("tap SWITCH SITE");
            Assert.Contains("Your move is in progress.", list);
            Assert.Contains("INACTIVE ACCOUNTS", list);

            phone.Run("tap Flat 3, 41 Mill Street, Hollowbrook, HB1 2DL");
            // The moving site's dashboard shows the move notice instead of accounts, so the home
            // site's gas number must be absent.
            var moving = phone.Until(phone.Screen, "Your account is moving");
            Assert.Contains("Flat 3, 41 Mill Street", moving);
            Assert.DoesNotContain(Gas, moving);

            phone.Run("tap SWITCH SITE", "tap " + Steps.HomeSite);
            // Choosing the home site again reloads its balances.
            Assert.Contains("<Gas £42.17 " + Gas + " Credit>", phone.Until(phone.Screen, Gas));
        }

        [Fact]
        public async Task TariffSummaryOpensItsDetailsAndShowsTheErrorWhenTariffsFail()
        {
            await using var phone = await AtHomeSiteAsync();

            var details = phone.Until("tap Tariff name", "page TariffDetailsPage");
            Assert.Contains("YOUR GAS TARIFF", details);
            Assert.Contains("Monthly Direct Debit", details);

            phone.Run("back");
            // A 500 on tariff requests takes effect at the next pull, which swaps the tariff
            // summary for an error.
            Change(phone, u => u.TariffsError = 500);
            var screen = phone.Until("pull", "Tariff details aren't available right now");
            Assert.DoesNotContain("Tariff name", screen);
            phone.Run("tap " + Gas);
            // Even while tariffs fail, the account menu still opens the details page, which then
            // shows this text.
            Assert.Contains("There’s nothing you need to do", phone.Until("tap View tariff details", "page TariffDetailsPage"));
        }

        [Fact]
        public async Task AlertCardsShowAndSubmitOpensTheReadingPage()
        {
            await using var phone = await AtHomeSiteAsync();

            // Waiting for the renewal card makes sure the alert cards have loaded before the rest
            // are checked.
            var screen = phone.Until(phone.Screen, "<Renew now>");
            Assert.Contains("It's time to send us a gas meter reading.\n<Submit>", screen);
            Assert.Contains("Your latest electricity bill is ready to view.\n<View>", screen);
            Assert.Contains("Your next gas Direct Debit of £45.00 will be taken on the 1st of the month.", screen);
            // The Direct Debit notice has no button, so no "<" follows its text.
            Assert.DoesNotContain("1st of the month.\n<", screen);
            Assert.Contains("We've reviewed your electricity Direct Debit and suggest a new amount.\n<View>", screen);
            Assert.Contains("Enter your gas meter reading", phone.Until("tap Submit", "page SubmitMeterReadingPage"));

            phone.Run("back");
            // View here opens a "Feature Unavailable" alert instead of a page.
            Assert.Contains("-- alert: Feature Unavailable", phone.Until("tap View", "-- alert"));
        }

        [Fact]
        public async Task RenewNowOpensTheBrowserAndAReadingAlertForSeveralAccountsOpensTheChooser()
        {
            await using var phone = await AtHomeSiteAsync();

            Assert.Contains("handed to browser: https://products.energy-provider.example/change-tariff/", phone.Until("tap Renew now", "handed to browser"));

            phone.Run("back");
            // The meter reminder is moved to both accounts, so Submit no longer has a single
            // account to open.
            Change(phone, u =>
            {
                var reminder = u.Alerts.First(a => a.AlertType == AlertType.MeterReminder);
                reminder.Accounts = new[] { Gas, Electricity };
                reminder.Message = "It's time to send us your meter readings.";
            });
            phone.Until("pull", "It's time to send us your meter readings.");
            // With two accounts, Submit opens the account chooser.
            Assert.Contains("Choose an account", phone.Until("tap Submit", "page AccountSelector"));
        }

        [Fact]
        public async Task ADirectDebitReviewAlertForSeveralAccountsOpensTheDirectDebitChooser()
        {
            await using var phone = await AtHomeSiteAsync();

            Change(phone, u =>
            {
                // The review's View is then the only one on the dashboard.
                u.Alerts.RemoveAll(a => a.AlertType != AlertType.DirectDebitAmount);
                // Single also checks that exactly one Direct Debit alert was left.
                var review = u.Alerts.Single();
                review.Accounts = new[] { Gas, Electricity };
                review.Message = "We've reviewed your Direct Debits.";
            });
            phone.Until("pull", "We've reviewed your Direct Debits.");
            Assert.Contains("Direct Debit options", phone.Until("tap View", "Direct Debit options"));

            // Choosing gas in the chooser opens its review with the suggested amount.
            var screen = phone.Until("tap Gas Review Direct Debit", "page DirectDebitReviewPage");
            Assert.Contains("£48.00 a month", screen);
        }

        [Fact]
        public async Task WhatsNewBannerOpensThePromotionOnceForThisVersion()
        {
            await using var phone = await AtHomeSiteAsync();

            Assert.Contains("Using the app just got easier", phone.Until(phone.Screen, "What’s new?"));
            phone.Until("tap What’s new?", "page PromotionNotificationPopup");
            // After Close, the banner is gone from the dashboard.
            Assert.DoesNotContain("What’s new?", phone.Until("tap Close", "page DashboardPage"));
        }

        [Fact]
        public async Task QuicklinkOpensItsPageInTheBrowser()
        {
            await using var phone = await AtHomeSiteAsync();

            Assert.Contains("handed to browser: https://energy-supplier.example/help/contact-us", phone.Until("tap Contact us", "handed to browser"));
        }

        [Fact]
        public async Task MissingAccountPromptOpensItsPopupAndGoesOnceDismissed()
        {
            await using var phone = await DeviceHost.StartAsync();
            phone.FirstRun("sam.taylor@example.com", "Quiet#Hill7");
            const string prompt = "Can’t see your electricity account?";
            // This user's site has no electricity account, so the prompt appears.
            phone.Until("tap 5 Beacon Court, Westmere, WM4 8RS", prompt);

            Assert.Contains("page AddMissingAccount", phone.Until("tap " + prompt, "page AddMissingAccount"));
            Assert.Contains("handed to browser: https://account.example/your-products/add-product", phone.Until("tap Go to my.energy-account.example", "handed to browser"));
            phone.Run("back");
            // IconClose dismisses the prompt, and the screen returned no longer has it.
            Assert.DoesNotContain(prompt, phone.Run("tap IconClose"));
        }
    }
}
