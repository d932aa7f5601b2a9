/*
 * Tests signing in, the privacy choice, PIN creation and confirmation, fingerprint unlock,
 * reauthentication and logging out. Tests that need a returning user start twice on one home
 * folder, so the first start's stored settings and secure values shape the second start. Stored
 * settings are checked by creating a new AppConfiguration after the app has acted. Waiting holds
 * the polling helpers that every job class uses: commands retry while the host finds nothing to
 * act on, and screens are polled until they show the expected text.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using TalveTro.Device;
using Xamarin.Essentials;
using TalveTro.Tests.Server;
using Xunit;

namespace TalveTro.Tests.Jobs
{
    public class SignInTests
    {
        [Fact]
        public async Task PolicyLinkAndAWrongPasswordThenSignInOpensThePinEntry()
        {
            await using var phone = await DeviceHost.StartAsync();

            // Log in first shows the privacy opt-in page.
            Assert.Contains("Data and privacy", phone.Until("tap Log in", "page OptInPage"));
            Assert.Contains("handed to browser: https://energy-supplier.example/about-us/legal/mobile-app-privacy-policy", phone.Run("tap Privacy Policy page"));
            phone.Until("back", "page OptInPage");
            // Accepting opens the sign-in server's authorize page.
            Assert.Contains("/connect/authorize", phone.Run("tap Accept and continue"));
            // A wrong password keeps the user on the sign-in page with an error; the right one
            // leads on to creating a PIN.
            Assert.Contains("Incorrect email or password", phone.Run($"signin {SignedInServices.Email} wrong"));
            Assert.Contains("Create a PIN", phone.Until($"signin {SignedInServices.Email} {SignedInServices.Password}", "page EnterPinPage"));
        }

        [Fact]
        public async Task PrivacySettingsSwitchOnThenAcceptOpensTheSignInOptedIn()
        {
            await using var phone = await DeviceHost.StartAsync();
            phone.Until("tap Log in", "page OptInPage");
            phone.Until("tap Privacy settings", "page PrivacySettingsPage");

            // Switching Allow on before accepting is what opts the user in.
            Assert.Contains("(on) Allow", phone.Run("toggle Allow"));
            Assert.Contains("/connect/authorize", phone.Run("tap Accept and continue"));
            // A new AppConfiguration reads back what the app stored: the opt-in flag, and a log id
            // created with it.
            Assert.True(new AppConfiguration().UserOptedInToAnalytics);
            Assert.NotNull(new AppConfiguration().LogId);
        }

        [Fact]
        public async Task PrivacySettingsSwitchedBackOffLeavesTheUserOptedOut()
        {
            await using var phone = await DeviceHost.StartAsync();
            phone.Until("tap Log in", "page OptInPage");
            phone.Until("tap Privacy settings", "page PrivacySettingsPage");

            // Toggling twice leaves the switch off, as it started.
            phone.Run("toggle Allow", "toggle Allow");

            Assert.Contains("(off) Allow", phone.Screen());
            Assert.False(new AppConfiguration().UserOptedInToAnalytics);
            // The null-coalescing fallback lets Assert.Empty accept a log id that is either
            // missing or empty.
            Assert.Empty(new AppConfiguration().LogId ?? "");
        }

        [Fact]
        public async Task PinsThatDontMatchGoBackToEntryThenLetsGoShowsTheDashboard()
        {
            await using var phone = await DeviceHost.StartAsync();
            // SignIn ends on the PIN entry page.
            phone.SignIn();

            phone.Until(() => phone.TypePin(Steps.Pin), "page ConfirmPinPage");
            // A different PIN at the confirmation step raises the mismatch alert.
            Assert.Contains("The PINs you entered didn't match", phone.Until(() => phone.TypePin("1357"), "-- alert"));
            // Answering the alert sends the user back to enter the PIN from the start.
            Assert.Contains("page EnterPinPage", phone.Until("answer OK", "page EnterPinPage"));
            phone.Until(() => phone.TypePin(Steps.Pin), "page ConfirmPinPage");
            // Matching PINs reach the completion page.
            Assert.Contains("<Let's go>", phone.Until(() => phone.TypePin(Steps.Pin), "page FirstRunCompletePage"));
            var screen = phone.Until("tap Let's go", "page DashboardPage");

            Assert.Contains("tabs: *Dashboard*", screen);
        }

        [Fact]
        public async Task FingerprintChosenAtFirstRunUnlocksTheReturningUser()
        {
            // The options share one home folder across both starts. Biometrics makes the
            // choose-authentication page appear after the PIN.
            var options = ReturningOptions(biometrics: true);
            // The block disposes the first phone before the second start on the same folder.
            await using (var first = await DeviceHost.StartAsync(options))
            {
                first.SignIn();
                first.Until(() => first.TypePin(Steps.Pin), "page ConfirmPinPage");
                Assert.Contains("<No thanks>", first.Until(() => first.TypePin(Steps.Pin), "page ChooseAuthenticationPage"));
                first.Until("tap Use fingerprint", "page FirstRunCompletePage");
                first.Until("tap Let's go", "page DashboardPage");
            }

            await using var phone = await DeviceHost.StartAsync(options);

            // On the next start, the stored fingerprint choice brings up the unlock dialog at
            // once.
            Assert.Contains("Unlock with your fingerprint", phone.Until("screen", "-- dialog"));
            Assert.Contains("page DashboardPage", phone.Until("answer Touch the sensor", "page DashboardPage"));
        }

        [Fact]
        public async Task NoThanksSkipsTheFingerprint()
        {
            // Without ReturningOptions, this phone gets its home folder from the host.
            await using var phone = await DeviceHost.StartAsync(new DeviceOptions { Biometrics = true });
            phone.SignIn();
            phone.Until(() => phone.TypePin(Steps.Pin), "page ConfirmPinPage");
            phone.Until(() => phone.TypePin(Steps.Pin), "page ChooseAuthenticationPage");

            Assert.Contains("page FirstRunCompletePage", phone.Until("tap No thanks", "page FirstRunCompletePage"));
        }

        [Fact]
        public async Task AWrongPinIsRefusedAndTheRightOneUnlocks()
        {
            await using var phone = await Steps.StartReturningAsync();
            phone.Until("screen", "page AuthenticationPage");

            // A wrong PIN is refused with an alert; after OK, the stored PIN unlocks the app.
            Assert.Contains("Incorrect PIN", phone.Until(() => phone.TypePin("1357"), "-- alert"));
            phone.Run("answer OK");
            Assert.Contains("tabs: *Dashboard*", phone.Until(() => phone.TypePin(Steps.Pin), "page DashboardPage"));
        }

        [Fact]
        public async Task ASessionTheServerNoLongerRenewsAsksToSignInAgain()
        {
            var options = ReturningOptions(biometrics: false);
            await using (var first = await DeviceHost.StartAsync(options))
            {
                // FirstRun completes sign-in and PIN, so this phone holds tokens for the second
                // start.
                first.FirstRun();
                // The sign-in server ends the session: the 401 can't be renewed.
                first.Server.State.Tokens.EndUserTokens(first.Server.State.Data.Users.First(u => u.Email == SignedInServices.Email).Sub);
            }
            await using var phone = await DeviceHost.StartAsync(options);

            phone.Until("screen", "page AuthenticationPage");
            // The stored session can't be renewed, so entering the PIN leads to the reauthenticate
            // page and sets the stored flag.
            Assert.Contains("Please log in again", phone.Until(() => phone.TypePin(Steps.Pin), "page ReauthenticatePage"));
            Assert.True(new AppConfiguration().RequiresReauthentication);
            // Log in now uses the reauthenticate callback path, which appears URL-encoded in the
            // authorize address.
            Assert.Contains("callback%2Freauthenticate", phone.Run("tap Log in"));
            Assert.Contains("page DashboardPage", phone.Until($"signin {SignedInServices.Email} {SignedInServices.Password}", "page DashboardPage"));
            // A successful sign-in clears the flag and opens the dashboard.
            Assert.False(new AppConfiguration().RequiresReauthentication);
        }

        [Fact]
        public async Task ReauthenticationRequiredAtStartShowsReauthenticate()
        {
            // Setting Phone.HomeFolder before the start makes AppConfiguration and SecureStorage
            // write into this phone's folder.
            var home = Steps.NewHome();
            Phone.HomeFolder = home;
            // Only the property setters matter here; the created instance is discarded.
            new AppConfiguration { UserHasCompletedFirstRun = true, RequiresReauthentication = true };
            // A stored id token is what makes the app treat this as an earlier sign-in.
            await SecureStorage.SetAsync("IdToken", "id-token-of-an-earlier-sign-in");

            await using var phone = await DeviceHost.StartAsync(new DeviceOptions { HomeFolder = home });

            Assert.Contains("Please log in again", phone.Until("screen", "page ReauthenticatePage"));

            // An abandoned sign-in says so; back leaves only for the background.
            phone.Run("tap Log in");
            // Delivers the callback with an access_denied error, which the app reports in an
            // alert.
            Assert.Contains("We couldn't sign you in", phone.Until("open co.uk.talvetro://callback/reauthenticate?error=access_denied", "-- alert"));
            phone.Run("answer OK");
            // Back from this page only sends the app to the background, and launching it again
            // returns to the same page.
            Assert.Contains("home screen (the app is in the background)", phone.Run("back"));
            Assert.Contains("page ReauthenticatePage", phone.Run("launch"));
        }

        [Fact]
        public async Task LogOutAfterACancelReturnsToWelcomeAndTheNextStartIsAFirstRun()
        {
            var options = ReturningOptions(biometrics: false);
            await using (var phone = await DeviceHost.StartAsync(options))
            {
                phone.FirstRun();
                phone.Until("tab More", "page MorePage");
                // Log out asks for confirmation first, and Cancel leaves the user on the More
                // page.
                Assert.Contains("Are you sure you want to log out?", phone.Until("tap Log out", "-- confirm"));
                Assert.DoesNotContain("-- confirm", phone.Run("answer Cancel"));
                Assert.Contains("page MorePage", phone.Screen());

                phone.Until("tap Log out", "-- confirm");
                Assert.Contains("page WelcomePage", phone.Until("answer Log out", "page WelcomePage"));
                // Logging out removes the stored PIN and resets the first-run flag, so the next
                // start shows Welcome.
                Assert.Null(await SecureStorage.GetAsync("Pin"));
                Assert.False(new AppConfiguration().UserHasCompletedFirstRun);
            }

            await using var again = await DeviceHost.StartAsync(options);
            Assert.Contains("page WelcomePage", again.Until("screen", "page WelcomePage"));
        }

        /// <summary>Options for two starts on one phone, each with a server of its own as the start command has.</summary>
        private static DeviceOptions ReturningOptions(bool biometrics) => new DeviceOptions { HomeFolder = Steps.NewHome(), Biometrics = biometrics };
    }

    /// <summary>Steps that wait for the screen they lead to: on a busy machine the app's thread-pool work can outlast the host's settling.</summary>
    internal static class Waiting
    {
        /// <summary>Runs the command (again while it finds nothing to act on), then looks until the screen shows the text.</summary>
        public static string Until(this DeviceHost phone, string command, string shows) => phone.Until(() =>
        {
            // Counts failed attempts. The filter catches the first 30 failures, so a 31st
            // InvalidOperationException propagates.
            for (var i = 0; ; i++)
            {
                try
                {
                    return phone.Run(command);
                }
                catch (InvalidOperationException) when (i < 30)
                {
                    // Reads the screen between attempts, giving the app's background work time to
                    // bring up the control.
                    phone.Run("screen");
                }
            }
        }, shows);

        /// <summary>
        /// Runs the action once, then reads the screen up to 50 more times. It returns the last
        /// screen even if the text never showed, so callers still assert on it.
        /// </summary>
        public static string Until(this DeviceHost phone, Func<string> act, string shows)
        {
            var screen = act();
            for (var i = 0; i < 50 && !screen.Contains(shows); i++)
                screen = phone.Run("screen");
            return screen;
        }

        /// <summary>
        /// Takes the default privacy choice, then signs in and waits for the PIN entry page.
        /// </summary>
        public static void SignIn(this DeviceHost phone, string email = SignedInServices.Email, string password = SignedInServices.Password)
        {
            phone.Until("tap Log in", "page OptInPage");
            phone.Run("tap Accept and continue");
            phone.Until($"signin {email} {password}", "page EnterPinPage");
        }
    }
}
