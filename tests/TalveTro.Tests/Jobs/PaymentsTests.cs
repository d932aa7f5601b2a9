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
            phone.Run("tap Log in", "tap Accept and continue", "signin sam.taylor@example.com Quiet#Hill7");
            phone.TypePin(Steps.Pin);
            phone.TypePin(Steps.Pin);
            phone.Run("tap Let's go");

            Assert.Contains("You haven't made any payments yet", phone.Run("tab Payments"));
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
