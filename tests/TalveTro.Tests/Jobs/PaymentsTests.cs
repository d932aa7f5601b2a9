using System;
using System.Threading.Tasks;
using RenraZo.Customer.Info.Nswag.Client.V4;
using TalveTro.Device;
using TalveTro.StandIn.Server;
using TalveTro.Tests.Server;
using Xunit;

namespace TalveTro.Tests.Jobs
{
    public class PaymentsTests
    {
        [Fact]
        public async Task MakeAPaymentFromThePaymentsHeaderOpensThePaymentPageAndOfflineGivesNetworkError()
        {
            await using var phone = await Steps.StartAtDashboardAsync();

            // Waits for the account balance so that the tab has finished loading before the next
            // tap.
            phone.Until("tab Payments", "Your electricity account is £18.40 in debit.");

            var screen = phone.Run("tap Make a payment");
            // The payment page opens in the browser, not in the app. Only the start of the
            // address, up to the tracking parameter, is matched, so later query values can vary.
            Assert.Contains("handed to browser: https://my.energy-supplier.example/bills-and-payments/make-payment/payment-account?utm_campaign", screen);

            // Back returns from the browser; with the network cut, the same tap raises the network
            // alert instead of the handoff.
            screen = phone.Run("back", "offline", "tap Make a payment");
            Assert.Contains("alert: Network Error", screen);
            // Closes the alert and restores the network before the phone is disposed.
            phone.Run("answer Ok", "online");
        }

        [Fact]
        public async Task PaymentHistoryShowsTheLastTwelveMonthsNewestFirstAndReloadsOnPullAndSiteSwitch()
        {
            await using var phone = await Steps.StartAtDashboardAsync();

            var screen = phone.Run("tab Payments");
            // Passes only if November is present (index 0 or more) and comes no later than
            // October's index. If October were missing, its IndexOf would be -1 and the range
            // would fail, so this also checks newest-first order.
            Assert.InRange(screen.IndexOf("November 2026"), 0, screen.IndexOf("October 2026"));
            // Removing carriage returns makes the block match on any line ending. Within a month,
            // the gas payment is listed before the electricity one, each with its date and amount,
            // and then the next month's header follows.
            Assert.Contains("November 2026\nDirect Debit (Gas)\n01 Nov 2026\n£45.00\nDirect Debit (Electricity)\n01 Nov 2026\n£62.00\nOctober 2026", screen.Replace("\r", ""));
            Assert.DoesNotContain("December 2025", screen);

            // The server reads this data on its own threads, so the new payment, dated now, is
            // added under the Sync lock.
            lock (phone.Server.State.Sync)
                phone.Server.State.Data.Users[0].FindAccount("810000123456").Payments.Add(
                    new PaymentHistory { PaymentAmount = 30, PaymentDate = DateTimeOffset.UtcNow, PaymentMethod = PaymentMethod.Card, PaymentMedium = "Debit card" });
            // Leaving the tab and coming back does not fetch again, so the new payment is not
            // shown yet.
            Assert.DoesNotContain("£30.00", phone.Run("tab Dashboard", "tab Payments"));
            // A pull refreshes the history; Until polls because the fetch completes after the
            // gesture.
            Assert.Contains("£30.00", phone.Until("pull", "£30.00"));

            phone.Run("tab Dashboard", "tap SWITCH SITE", "tap Flat 3, 41 Mill Street, Hollowbrook, HB1 2DL");
            // Waits for an amount that belongs only to the other site, which shows its history has
            // loaded.
            screen = phone.Until("tab Payments", "£96.20");
            Assert.Contains("Payment (Electricity)\n05 Oct 2026", screen.Replace("\r", ""));
            // None of the first site's Direct Debit rows remain after the switch.
            Assert.DoesNotContain("Direct Debit (Gas)", screen);
        }

        [Fact]
        public async Task PaymentHistoryTheServerCannotGiveShowsTheErrorView()
        {
            // This server is not owned by an await using. It is disposed by hand once the
            // dashboard has loaded, so only later requests, such as the payment history, fail.
            var server = await StandInServer.StartAsync(SignedInServices.SampleData);
            await using var phone = await Steps.StartAtDashboardAsync(new DeviceOptions { Server = server });
            await server.DisposeAsync();

            var screen = phone.Until("tab Payments", "Sorry, your payment history is unavailable");
            Assert.Contains("Sorry, your payment history is unavailable at the moment", screen);
            Assert.DoesNotContain("Direct Debit (Gas)", screen);
        }

        [Fact]
        public async Task PaymentHistoryIsEmptyForACustomerWithoutPayments()
        {
            // Starts without StartAtDashboardAsync, because that helper expects the home site, and
            // signs in as a different sample customer.
            await using var phone = await DeviceHost.StartAsync();
            phone.FirstRun("sam.taylor@example.com", "Quiet#Hill7");
            // Sam has a second site, which has moved supplier: the site list asks which one.
            phone.Until("tap 5 Beacon Court, Westmere, WM4 8RS", "page DashboardPage");

            Assert.Contains("You haven't made any payments yet", phone.Until("tab Payments", "You haven't made any payments yet"));
        }

        [Fact]
        public async Task ReviewDirectDebitChoosesAnAccountThenShowsTheRecommendedAmountAndItsPopups()
        {
            await using var phone = await Steps.StartAtDashboardAsync();
            // Waits until the Direct Debit button has rendered before tapping it.
            phone.Until("tab Payments", "Set up / Review Direct Debit");

            Assert.Contains("Direct Debit options", phone.Run("tap Set up / Review Direct Debit"));

            // Choosing the electricity account opens the review page with a monthly
            // recommendation.
            var screen = phone.Run("tap Electricity Review Direct Debit");
            Assert.Contains("page DirectDebitReviewPage", screen);
            Assert.Contains("£66.53 a month", screen);

            // Each popup is closed before the next one opens, and the assertion checks that
            // closing removes its text.
            Assert.Contains("How could the time of year affect my payment amount?", phone.Run("tap Find out how the Direct Debit review works"));
            Assert.DoesNotContain("How could the time of year", phone.Run("tap Close"));
            Assert.Contains("we suggest paying £66.53 a month.", phone.Run("tap How is this calculated?"));
            phone.Run("tap Close");

            screen = phone.Run("tap Change payment amount");
            // Changing the amount is done on the website, so the app only hands the address to the
            // browser.
            Assert.Contains("handed to browser: https://my.energy-supplier.example/your-products/direct-debit/review-amount", screen);
        }

        [Fact]
        public async Task AccountsThatCannotBeReviewedShowTheirFalloutCards()
        {
            await using var phone = await Steps.StartAtDashboardAsync();
            phone.Until("tab Payments", "Set up / Review Direct Debit");
            // Gives each account its own fault under the Sync lock: a billing exception on one
            // account, and an extra register on the electricity account's first meter.
            lock (phone.Server.State.Sync)
            {
                var alex = phone.Server.State.Data.Users[0];
                alex.FindAccount("810000123456").BillingException = true;
                alex.FindAccount("820000123457").Meters[0].Registers.Add(new MeterRegister { RegisterId = "3", NumberOfDigits = 5 });
            }

            // The gas account gets the card that says usage can't be calculated, not the tariff
            // card.
            var screen = phone.Run("tap Set up / Review Direct Debit", "tap Gas Review Direct Debit");
            Assert.Contains("We're currently unable to calculate your usage", screen);
            Assert.DoesNotContain("because of your tariff type", screen);

            // Cancel leaves the fallout card; the options are opened again to reach the
            // electricity account.
            screen = phone.Run("tap Cancel", "tap Set up / Review Direct Debit", "tap Electricity Review Direct Debit");
            Assert.Contains("You can't review your Direct Debit because of your tariff type.", screen);
            // The tariff card also gives the number to call.
            Assert.Contains("0306 999 0123", screen);
        }

        [Fact]
        public async Task OtherPaymentMethodsOpenTheSetUpPageAndAMovingSiteShowsTheMove()
        {
            // The data is changed before any phone starts, so no lock is needed. The server is
            // declared first, so await using disposes the phone before the server.
            await using var server = await StandInServer.StartAsync(SignedInServices.SampleData);
            var alex = server.State.Data.Users[0];
            // An account that isn't on Direct Debit offers Set up, which hands off to the
            // eligibility page.
            alex.FindAccount("810000123456").PaymentSetup.PaymentMethod = "QuarterlyCredit";
            // A migration in progress replaces the review amount with the migration card.
            alex.FindAccount("820000123457").MigrationStatus = "inProgress";
            await using var phone = await Steps.StartAtDashboardAsync(new DeviceOptions { Server = server });
            phone.Until("tab Payments", "Set up / Review Direct Debit");

            var screen = phone.Run("tap Set up / Review Direct Debit", "tap Gas Set up Direct Debit");
            Assert.Contains("handed to browser: https://my.energy-supplier.example/your-products/direct-debit/eligibility", screen);

            screen = phone.Run("back", "tap Set up / Review Direct Debit", "tap Electricity Review Direct Debit");
            Assert.Contains("While we set up your account, you won't be able to", screen);
            Assert.DoesNotContain("£66.53 a month", screen);
            Assert.Contains("handed to browser: https://energy-supplier.example/help/moving-supplier", phone.Run("tap question and answer page."));
        }
    }
}
