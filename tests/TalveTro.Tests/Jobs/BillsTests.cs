using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TalveTro.Device;
using TalveTro.StandIn.Server;
using TalveTro.Tests.Server;
using Xunit;

namespace TalveTro.Tests.Jobs
{
    public class BillsTests
    {
        /// <summary>The sample data with no bills on the home site's accounts.</summary>
        private static string DataWithoutBills() => SignedInServices.SampleDataChanged(data =>
        {
            // Every account whose number starts with "8" gets an empty bills array; both of the
            // home site's account numbers used in the dashboard tests do.
            foreach (var account in data["users"][0]["accounts"].Where(a => ((string)a["accountNo"]).StartsWith("8")))
                account["bills"] = new JArray();
        });

        [Fact]
        public async Task BillHistoryShowsByYear()
        {
            await using var phone = await Steps.StartAtDashboardAsync();

            var screen = phone.Run("tab Bills");

            Assert.Contains("page StatementsPage", screen);
            Assert.Contains("Your annual summary is ready to view.", screen);
            Assert.Contains("2026\nGas Bill\n10 Nov 2026\nElectricity Bill\n10 Nov 2026", screen);
            Assert.Contains("Annual Summary (Gas)\n30 Jun 2026", screen);
            // The earlier year is checked on the screen after a pull, not on the first screen.
            Assert.Contains("2025\nElectricity Bill\n10 Nov 2025", phone.Run("pull"));
        }

        [Fact]
        public async Task NoBillsShowTheEmptyView()
        {
            await using var phone = await Steps.StartAtDashboardAsync(new DeviceOptions { DataFile = DataWithoutBills() });

            var screen = phone.Run("tab Bills");

            Assert.Contains("You don't have any bills yet", screen);
            Assert.DoesNotContain("Electricity Bill", screen);
        }

        [Fact]
        public async Task BillsOutageShowsTheBannerUntilRefreshFindsItOver()
        {
            // The outage window runs from an hour ago to two hours ahead, so it is current
            // whenever the test runs. "O" writes round-trip ISO 8601 times, and the doubled braces
            // and quotes are escapes in the interpolated verbatim string.
            var outage = SignedInServices.SampleDataWith("serviceStatus", $@"[{{ ""serviceName"": ""PLogNoBill"", ""alertType"": ""Unplanned"",
                ""alertStartDate"": ""{DateTime.UtcNow.AddHours(-1):O}"", ""alertEndDate"": ""{DateTime.UtcNow.AddHours(2):O}"" }}]");
            await using var phone = await Steps.StartAtDashboardAsync(new DeviceOptions { DataFile = outage });

            var screen = phone.Run("tab Bills");
            Assert.Contains("Sorry, bill history is currently unavailable", screen);
            Assert.DoesNotContain("Electricity Bill", screen);
            // A refresh while the status entry is still present keeps the banner.
            Assert.Contains("Sorry, bill history is currently unavailable", phone.Run("tap Refresh the app"));

            // The status is cleared directly on the running server's state, so only the next
            // refresh finds the outage over.
            phone.Server.State.Data.ServiceStatus.Clear();
            screen = phone.Run("tap Refresh the app");

            Assert.DoesNotContain("Sorry, bill history is currently unavailable", screen);
            Assert.Contains("Electricity Bill", screen);
        }

        [Fact]
        public async Task BillHistoryTheServerCannotGiveShowsTheErrorView()
        {
            var server = await StandInServer.StartAsync(SignedInServices.SampleData);
            await using var phone = await Steps.StartAtDashboardAsync(new DeviceOptions { Server = server });
            // Stopping the server after the dashboard has loaded makes the bill history request
            // fail.
            await server.DisposeAsync();

            var screen = phone.Run("tab Bills");

            Assert.Contains("Sorry, your bill history is unavailable at the moment", screen);
        }

        [Fact]
        public async Task OpeningABillHandsItsPdfToTheViewer()
        {
            await using var phone = await Steps.StartAtDashboardAsync();
            phone.Run("tab Bills");

            var screen = phone.Run("tap Electricity Bill");

            // The viewer line carries the bill's file name and a byte count of any size.
            Assert.Matches(@"-- handed to PDF viewer: Electricity bill 10 Nov 2026\.pdf \(\d+ bytes\)", screen);
        }

        [Fact]
        public async Task FailedDownloadAndRefreshAreReported()
        {
            // Removing this document from the electricity account keeps the bill listed but makes
            // its download fail.
            var file = SignedInServices.SampleDataChanged(data =>
                ((JObject)data["users"][0]["accounts"].First(a => (string)a["accountNo"] == "820000123457")["documents"]).Remove("BL-820000123457-20261110"));
            var server = await StandInServer.StartAsync(file);
            await using var phone = await Steps.StartAtDashboardAsync(new DeviceOptions { Server = server });
            phone.Run("tab Bills");

            var screen = phone.Run("tap Electricity Bill");
            Assert.True(screen.Contains("Error downloading bill, please try later") && !screen.Contains("PDF viewer"), screen);

            await server.DisposeAsync();
            // With the server stopped the pull fails, yet the bills already loaded stay listed
            // under the error.
            screen = phone.Run("pull");
            Assert.True(screen.Contains("We couldn't refresh your statement history") && screen.Contains("Electricity Bill"), screen);
        }
    }
}
