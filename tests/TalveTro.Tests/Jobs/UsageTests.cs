/*
 * Tests the Usage tab: charts and yearly month lists, fuel segments, drilling into days and half
 * hours, empty, error, gap and outage views, and the smart-usage reminder prompt. Most tests start
 * at the home site's dashboard with the sample data. StartAsync can instead change the sample
 * JSON, which is written to a separate data file before the phone starts. StartDualFuelAsync signs
 * in another sample customer whose single site opens directly on the dashboard. Month and day
 * labels are built from today's date, so the expectations move with the calendar.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TalveTro.Device;
using TalveTro.Tests.Server;
using Xunit;

namespace TalveTro.Tests.Jobs
{
    /// <summary>Smart usage, drilling into it, and smart-usage reminders.</summary>
    public class UsageTests
    {
        /// <summary>
        /// A fixed culture keeps month names in English whatever culture the test machine uses.
        /// </summary>
        private static readonly CultureInfo English = new CultureInfo("en-GB");
        /// <summary>
        /// Taken from today's date, so the month tapped below is always the previous calendar
        /// month.
        /// </summary>
        private static readonly DateTime LastMonth = DateTime.Today.AddMonths(-1);

        private static async Task<DeviceHost> StartAsync(Action<JObject> change = null)
        {
            // With no change, the unmodified sample data is served.
            if (change == null)
                return await Steps.StartAtDashboardAsync();
            return await Steps.StartAtDashboardAsync(new DeviceOptions { DataFile = SignedInServices.SampleDataChanged(change) });
        }

        /// <summary>The sample customer whose one site has smart gas (read monthly) and smart electricity (half-hourly).</summary>
        private static async Task<DeviceHost> StartDualFuelAsync()
        {
            var phone = await DeviceHost.StartAsync();
            // Until runs the whole first run once, then polls for the dashboard, since this
            // customer goes there without a site choice.
            Assert.Contains("page DashboardPage", phone.Until(() => phone.FirstRun("jamie.reed@example.com", "Smart-Home5"), "page DashboardPage"));
            return phone;
        }

        [Fact]
        public async Task SmartUsageShowsMonthsByYearWithTheChart()
        {
            await using var phone = await StartAsync();

            var screen = phone.Run("tab Usage");

            Assert.Contains("page UsageReadingsPage: Usage", screen);
            Assert.Contains("segments: *Electricity Usage* | Gas Readings", screen);
            Assert.Contains("chart Electricity: ", screen);
            Assert.Contains("Energy used so far this month", screen);
            // Each year's header is followed on the next line by its total, for the current year
            // and the year before.
            Assert.Contains(DateTime.Today.Year + "\nTotal £", screen);
            Assert.Contains(DateTime.Today.AddYears(-1).Year + "\nTotal £", screen);
            // Last month appears as a button that starts with its English name followed by a pound
            // amount.
            Assert.Contains("<" + LastMonth.ToString("MMMM", English) + " £", screen);
        }

        [Fact]
        public async Task SiteWithSmartMetersOpensOnUsageAfterASiteWithReadingsOnly()
        {
            await using var phone = await DeviceHost.StartAsync();
            phone.FirstRun();
            // The site list appears after the first run, so the screen is polled for it.
            phone.Until(phone.Screen, "page SiteSelectionPage");
            phone.Until("tap Flat 3, 41 Mill Street, Hollowbrook, HB1 2DL", "page DashboardPage");
            // This site has no smart usage and opens on the meter readings view.
            Assert.Contains("page UsageReadingsPage: Meter Readings", phone.Run("tab Usage"));

            phone.Run("tab Dashboard");
            phone.Until("tap SWITCH SITE", "page SiteSelectionPage");
            // Waits until the home site's postcode shows, which confirms the switch has finished.
            phone.Until("tap " + Steps.HomeSite, "HB3 7QT");
            // Back on the home site, the tab opens on smart usage with the chart.
            var screen = phone.Run("tab Usage");

            Assert.Contains("segments: *Electricity Usage* | Gas Readings", screen);
            Assert.Contains("chart Electricity: ", screen);
        }

        [Fact]
        public async Task FuelSegmentsPickTheChart()
        {
            await using var phone = await StartDualFuelAsync();

            // The reminder prompt appears on the first visit, and Yes dismisses it before the
            // segments are read.
            var both = phone.Run("tab Usage", "tap Yes, remind me");
            var gas = phone.Run("tap Gas");

            Assert.Contains("segments: *Both* | Gas | Electricity", both);
            Assert.Contains("chart Electricity usage: ", both);
            Assert.Contains("chart Gas usage: ", both);
            Assert.Contains("segments: Both | *Gas* | Electricity", gas);
            Assert.Contains("chart Gas: ", gas);
            // The Gas segment shows only the gas chart.
            Assert.DoesNotContain("chart Electricity", gas);
        }

        [Fact]
        public async Task NoUsageShowsTheEmptyView()
        {
            // Removing the usage of the first user's second account leaves nothing to chart. The
            // empty view then appears without the reminder prompt.
            await using var phone = await StartAsync(data => ((JObject)data["users"][0]["accounts"][1]).Remove("usage"));

            var screen = phone.Run("tab Usage");

            Assert.Contains("We don’t have any usage data to show yet", screen);
            Assert.DoesNotContain("SmartNotificationInfo", screen);
        }

        [Fact]
        public async Task UsageThatCannotBeFetchedShowsTheErrorView()
        {
            // When usage is flagged unavailable, the fetch fails and both the error view and its
            // message appear.
            await using var phone = await StartAsync(data => data["users"][0]["accounts"][1]["usage"]["unavailable"] = true);

            var screen = phone.Until("tab Usage", "Sorry, your usage history is unavailable at the moment");

            Assert.Contains("Sorry, your usage history is unavailable at the moment", screen);
            Assert.Contains("Error updating energy usage", screen);
        }

        [Fact]
        public async Task SmartOutageShowsTheBannerAndRefreshChecksAgain()
        {
            // An end date far in the future keeps the first service-status entry active, so the
            // smart outage banner shows.
            await using var phone = await StartAsync(data => data["serviceStatus"][0]["alertEndDate"] = "2099-01-01T00:00:00Z");

            var screen = phone.Run("tab Usage");
            var again = phone.Run("tap Refresh the app");

            Assert.Contains("Sorry, smart usage is currently unavailable", screen);
            Assert.DoesNotContain("chart Electricity", screen);
            // Refreshing checks again, and because the outage is still active, the Refresh button
            // remains.
            Assert.Contains("<Refresh the app>", again);
        }

        [Fact]
        public async Task DrillIntoFullScreenDaysAndHalfHours()
        {
            await using var phone = await StartDualFuelAsync();
            phone.Run("tab Usage", "tap Yes, remind me");

            var chart = phone.Run("tap View Full Screen");
            var closed = phone.Run("tap Close");
            var days = phone.Run("tap " + LastMonth.ToString("MMMM", English));
            // Taps the 10th of last month, labelled with the day and the short month name.
            var halfHours = phone.Run("tap " + new DateTime(LastMonth.Year, LastMonth.Month, 10).ToString("dd MMM", English));

            Assert.Contains("page UsageChartPage", chart);
            Assert.Contains("chart Gas usage: ", chart);
            Assert.Contains("page UsageReadingsPage", closed);
            Assert.Contains("page DailyUsagePage", days);
            // Day and half-hour rows are listed as lines that start with a dash.
            Assert.Contains("\n- ", days);
            Assert.Contains("page HalfHourlyUsagePage", halfHours);
            Assert.Contains("\n- ", halfHours);
        }

        [Fact]
        public async Task MonthThatCannotBeDrilledIntoIsIgnored()
        {
            await using var phone = await StartAsync();
            phone.Run("tab Usage", "tap Yes, remind me");

            // With the sample data, last month's button does not lead to the daily page.
            var screen = phone.Run("tap " + LastMonth.ToString("MMMM", English));

            Assert.Contains("page UsageReadingsPage", screen);
            Assert.DoesNotContain("DailyUsagePage", screen);
        }

        [Fact]
        public async Task GapInUsageExplainsWhyWithALink()
        {
            // An end date four months back leaves a gap before today, which brings up the gap
            // message, its popup and the solutions link.
            await using var phone = await StartAsync(data => data["users"][0]["accounts"][1]["usage"]["endDate"] = DateTime.Today.AddMonths(-4).ToString("yyyy-MM-dd"));

            var usage = phone.Run("tab Usage");
            var popup = phone.Run("tap Why is this?");
            var link = phone.Run("tap See if there’s a solution");

            Assert.Contains("There’s a gap in your energy usage.", usage);
            Assert.Contains("This could happen if:", popup);
            Assert.Contains("handed to browser: https://energy-supplier.example/smart-meters/smart-meter-problems-and-solutions", link);
        }

        [Fact]
        public async Task RemindMeTurnsSmartRemindersOn()
        {
            await using var phone = await StartAsync();

            var asked = phone.Run("tab Usage");
            // Answering Yes turns on the smart reminders switch on the Notifications page.
            var notifications = phone.Run("tap Yes, remind me", "tab More", "tap Notifications");

            Assert.Contains("page SmartNotificationInfo", asked);
            Assert.Contains("(on) Reminders for smart energy use", notifications);
        }

        [Fact]
        public async Task WaitForMyBillShowsTheCancelPopup()
        {
            await using var phone = await StartAsync();
            phone.Run("tab Usage");

            // Choosing to wait for the bill shows a popup that explains how to change the choice
            // later.
            var cancel = phone.Run("tap wait for my bill");
            var notifications = phone.Run("tap Close", "tab More", "tap Notifications");

            Assert.Contains("You can change your mind anytime by selecting “Notifications” in the More menu.", cancel);
            // After this choice, the reminders switch is off.
            Assert.Contains("(off) Reminders for smart energy use", notifications);
        }
    }
}
