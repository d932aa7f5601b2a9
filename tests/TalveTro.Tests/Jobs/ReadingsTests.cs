/*
 * Tests submitting a meter reading from the dashboard alert and viewing the reading history. They
 * cover account choice, network and validation errors, camera permission for the torch, and the
 * fallback page shown while meter submission is down. Data changes are applied through
 * SampleDataChanged, which edits the first user's JSON and writes it to a separate data file.
 * AtHomeSiteAsync waits for the alert's Submit button, so every test begins with the alert ready
 * to tap.
 */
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
    public class ReadingsTests
    {
        /// <summary>
        /// The electricity account in the sample data; the account ending in 56 is the one the
        /// readings form treats as gas.
        /// </summary>
        private const string ElectricityAccount = "820000123457";

        /// <summary>The sample data with a change to Alex Morgan's data, in a file of its own.</summary>
        private static DeviceOptions Data(Action<JToken> change) =>
            new DeviceOptions { DataFile = SignedInServices.SampleDataChanged(data => change(data["users"][0])) };

        /// <summary>A first run, then the home site chosen: its dashboard once the alerts show.</summary>
        private static async Task<DeviceHost> AtHomeSiteAsync(DeviceOptions options = null)
        {
            var phone = await Steps.StartAtDashboardAsync(options);
            // The alerts load after the dashboard, so the screen is polled until the Submit button
            // shows.
            phone.Until("screen", "<Submit>");
            return phone;
        }

        /// <summary>
        /// Finds the account by number on the user's first site. First throws if no account
        /// matches.
        /// </summary>
        private static JToken Account(JToken user, string accountNo) =>
            user["sites"][0]["accounts"].First(a => (string)a["accountNo"] == accountNo);

        /// <summary>
        /// Adds the electricity account to the first alert, so Submit opens the account selector
        /// instead of the form. The given status decides whether the electricity account can then
        /// take a reading.
        /// </summary>
        private static DeviceOptions BothAccountsInTheAlert(string electricityStatus) => Data(user =>
        {
            ((JArray)user["alerts"][0]["accounts"]).Add(ElectricityAccount);
            Account(user, ElectricityAccount)["smartStatus"] = "Projected";
            Account(user, ElectricityAccount)["accountStatus"] = electricityStatus;
        });

        [Fact]
        public async Task SubmitAMeterReadingFromTheAlert()
        {
            await using var phone = await AtHomeSiteAsync();

            // The submit button stays disabled until a reading has been typed.
            var screen = phone.Until("tap Submit", "Meter serial no");
            Assert.Contains("Meter serial no: G4A1234567", screen);
            Assert.Contains("<Submit reading> [disabled]", screen);

            // The first attempt is made offline, so it fails with the network alert.
            screen = phone.Run("offline", "type 4052 4100", "tap Submit reading");
            Assert.Contains("alert: Network Error", screen);
            // Keeps answering while a network alert is still on screen, because how many alerts
            // appear is not fixed.
            while (screen.Contains("alert: Network Error"))
                screen = phone.Run("answer Ok");

            // Back online, this value draws the validation message and nothing is submitted.
            screen = phone.Run("online", "type 4052 4000", "tap Submit reading");
            Assert.Contains("This reading doesn’t look right.", screen);
            Assert.DoesNotContain("Meter reading submitted", screen);

            // The accepted value is typed and submitted once, and the screen is then polled for
            // the confirmation.
            screen = phone.Until(() => phone.Run("type 4052 4100", "tap Submit reading"), "Meter reading submitted");
            Assert.Contains("Thanks, we've got your meter reading.", screen);

            // The new reading appears in the gas history, dated today in day, full month and year
            // form.
            screen = phone.Until(() => phone.Run("tap Close", "tab Usage", "tap Gas Readings"), "4100");
            Assert.Contains(DateTime.UtcNow.ToString("dd MMMM yyyy"), screen);
            Assert.Contains("4100", screen);
        }

        [Fact]
        public async Task ChooseTheAccountAndSubmitAnother()
        {
            // With the electricity account Active, both accounts can take a reading.
            await using var phone = await AtHomeSiteAsync(BothAccountsInTheAlert("Active"));

            var screen = phone.Until("tap Submit", "page AccountSelector");
            Assert.Contains("page AccountSelector", screen);
            screen = phone.Until("tap Gas", "Meter serial no");
            Assert.Contains("Enter your gas meter reading:", screen);

            // After the gas reading, Submit another reading leads back to the selector, where
            // electricity can be chosen.
            phone.Until(() => phone.Run("type 4052 4100", "tap Submit reading"), "Submit another reading");
            screen = phone.Until("tap Submit another reading", "page AccountSelector");
            Assert.Contains("page AccountSelector", screen);
            screen = phone.Until("tap Electricity", "Meter serial no");
            Assert.Contains("Enter your electricity meter reading:", screen);
        }

        [Fact]
        public async Task AnAccountBeingMovedCannotTakeAReading()
        {
            // The status value is used exactly as the server data spells it. In this status the
            // electricity account is refused.
            await using var phone = await AtHomeSiteAsync(BothAccountsInTheAlert("MoveOficialDate"));

            phone.Until("tap Submit", "page AccountSelector");
            var screen = phone.Until("tap Electricity", "You can't submit");

            Assert.Contains("You can't submit your meter reading at this time", screen);
            // The refusal appears without the submission page ever opening.
            Assert.DoesNotContain("page SubmitMeterReadingPage", screen);
        }

        [Fact]
        public async Task TorchAsksForTheCamera()
        {
            await using var phone = await AtHomeSiteAsync();

            phone.Until("tap Submit", "Meter serial no");
            // The torch needs the camera, so the first toggle asks for permission; a denial leaves
            // the torch off.
            var screen = phone.Run("toggle Torch");
            Assert.Contains("Allow the app to use CAMERA?", screen);
            screen = phone.Run("answer Deny");
            Assert.Contains("(off) Torch", screen);

            // Denying with don't ask again leads to the app's own Permission required dialog.
            screen = phone.Run("toggle Torch", "answer Deny, don't ask again");
            Assert.Contains("Permission required", screen);
            Assert.Contains("(off) Torch", screen);
            // Unlike the app's other dialogs, the permission prompt stays when the app comes back.
            Assert.Contains("Permission required", phone.Run("home", "launch"));
            // The dialog's button opens the app's details page in the system settings.
            screen = phone.Run("answer Open Settings");
            Assert.Contains("APPLICATION_DETAILS_SETTINGS", screen);
        }

        [Fact]
        public async Task ReadingHistoryOnTheUsageTab()
        {
            await using var phone = await AtHomeSiteAsync();

            // Opens the gas readings once, then polls until the sample reading has loaded.
            var screen = phone.Until(() => phone.Run("tab Usage", "tap Gas Readings"), "4052");

            Assert.Contains("*Gas Readings*", screen);
            Assert.Contains("01 November 2026", screen);
            Assert.Contains("4052", screen);
            Assert.Contains("(e)", screen);
            Assert.DoesNotContain("Electricity Day", screen);
            // The history page links straight to the reading form.
            Assert.Contains("Meter serial no", phone.Until("tap Submit a meter reading", "Meter serial no"));
        }

        [Fact]
        public async Task MeterSubmissionsDownShowTheGuidanceUntilTheyAreBack()
        {
            await using var phone = await AtHomeSiteAsync();
            // An unplanned outage of meter submission, started an hour ago, is added under the
            // Sync lock.
            lock (phone.Server.State.Sync)
                phone.Server.State.Data.ServiceStatus.Add(new ServiceStatusData
                    { ServiceName = "NoMeterSubmission", AlertType = "Unplanned", AlertStartDate = DateTimeOffset.UtcNow.AddHours(-1) });

            // While the outage is active, Submit opens the static guidance page instead of the
            // form.
            var screen = phone.Until("tap Submit", "page StaticMeterReadPage");
            Assert.Contains("We can't take meter readings in the app at the moment.", screen);
            Assert.Contains("handed to browser: https://energy-supplier.example/help/meter-readings", phone.Run("tap Help with meter readings"));
            phone.Run("back");
            // Try again checks the outage once more and, while it lasts, stays on the guidance
            // page.
            Assert.Contains("page StaticMeterReadPage", phone.Run("tap Try again"));

            // Clearing every service status ends the outage, so the next Try again reaches the
            // form.
            lock (phone.Server.State.Sync)
                phone.Server.State.Data.ServiceStatus.Clear();
            screen = phone.Until("tap Try again", "Meter serial no");
            Assert.Contains("Meter serial no: G4A1234567", screen);
        }
    }
}
