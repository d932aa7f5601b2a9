using System.Threading.Tasks;
using TalveTro.Device;
using Xunit;

namespace TalveTro.Tests.Jobs
{
    public class PaymentsTests
    {
        [Fact]
        public async Task MakeAPaymentFromThePaymentsHeaderOpensThePaymentPageAndOfflineGivesNetworkError()
        {
            await using var phone = await Steps.StartAtDashboardAsync();

            var screen = phone.Run("tap ic_refresh_dashboard", "tab Payments");
            Assert.Contains("Your electricity account is £18.40 in debit.", screen);

            screen = phone.Run("tap Make a payment");
            Assert.Contains("handed to browser: https://my.energy-supplier.example/bills-and-payments/make-payment/payment-account?utm_campaign", screen);

            screen = phone.Run("back", "offline", "tap Make a payment");
            Assert.Contains("alert: Network Error", screen);
            phone.Run("answer Ok", "online");
        }

        [Fact]
        public async Task PaymentHistoryShowsTheLastTwelveMonthsNewestFirst()
        {
            await using var phone = await Steps.StartAtDashboardAsync();

            var screen = phone.Run("tab Payments");
            Assert.InRange(screen.IndexOf("November 2026"), 0, screen.IndexOf("October 2026"));
            Assert.Contains("Direct Debit (Electricity)\n01 Nov 2026\n£62.00", screen.Replace("\r", ""));
            Assert.DoesNotContain("December 2025", screen);
        }

        [Fact]
        public async Task PaymentHistoryIsEmptyForACustomerWithoutPayments()
        {
            await using var phone = await DeviceHost.StartAsync();
            phone.Until("tap Log in", "page OptInPage");
            phone.Run("tap Accept and continue");
            phone.Until("signin sam.taylor@example.com Quiet#Hill7", "page EnterPinPage");
            phone.Until(() => phone.TypePin(Steps.Pin), "page ConfirmPinPage");
            phone.Until(() => phone.TypePin(Steps.Pin), "page FirstRunCompletePage");
            // Sam has a second site, which has moved supplier: the site list asks which one.
            phone.Until("tap Let's go", "page SiteSelectionPage");
            phone.Run("tap 5 Beacon Court, Westmere, WM4 8RS");

            Assert.Contains("You haven't made any payments yet", phone.Until("tab Payments", "You haven't made any payments yet"));
        }

        [Fact]
        public async Task ReviewDirectDebitChoosesAnAccountThenShowsTheRecommendedAmount()
        {
            await using var phone = await Steps.StartAtDashboardAsync();

            var screen = phone.Run("tap ic_refresh_dashboard", "tab Payments", "tap Set up / Review Direct Debit");
            Assert.Contains("Direct Debit options", screen);

            screen = phone.Run("tap Electricity Review Direct Debit");
            Assert.Contains("page DirectDebitReviewPage", screen);
            Assert.Contains("£66.53 a month", screen);

            screen = phone.Run("tap Change payment amount");
            Assert.Contains("handed to browser:", screen);
        }
    }
}
