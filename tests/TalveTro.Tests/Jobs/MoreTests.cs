/*
 * Exercises the More tab from a fresh start: login details with email and password changes,
 * notification switches, privacy and analytics settings, links out to the browser, sharing the log
 * id and the rate-the-app prompt. StartAtMoreAsync signs in and opens More, while
 * StartAtPromptAsync seeds stored settings in a new home folder so that the rating prompt is due.
 * Besides screen text, tests check what the app stored through Preferences, AppConfiguration, the
 * App Center event record and the clipboard. Where a server must outlive a phone or fail mid-test,
 * the test starts it itself and passes it in DeviceOptions.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Microsoft.AppCenter;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using TalveTro.Device;
using TalveTro.StandIn.Server;
using Xamarin.Essentials;
using TalveTro.Tests.Server;
using Xunit;

namespace TalveTro.Tests.Jobs
{
    /// <summary>The More tab's jobs, each from the start.</summary>
    public class MoreTests
    {
        /// <summary>
        /// Password set by the change-password test and then used to sign in on a second phone.
        /// </summary>
        private const string NewPassword = "Fresh-2025";

        /// <summary>
        /// Waits for the welcome page's Log in button before the first run and for the tab bar
        /// after it, so "tab More" is sent to a loaded app. options may be null for the defaults.
        /// </summary>
        private static async Task<DeviceHost> StartAtMoreAsync(DeviceOptions options = null)
        {
            var phone = await DeviceHost.StartAsync(options);
            phone.Until("screen", "<Log in>");
            phone.FirstRun();
            phone.Until("screen", "tabs:");
            Assert.Contains("page MorePage", phone.Run("tab More"));
            return phone;
        }

        /// <summary>
        /// Opens login details and waits for the password mask dot, which marks the page as loaded.
        /// </summary>
        private static string LoginDetails(DeviceHost phone) => phone.Until("tap Login details", "●");

        [Fact]
        public async Task LoginDetailsShowTheEmailAndAMaskedPassword()
        {
            await using var phone = await StartAtMoreAsync();

            var screen = LoginDetails(phone);

            Assert.Contains("page LoginDetailsPage", screen);
            // Zero-width spaces are removed from the dump before the email is matched.
            Assert.Contains("alex.morgan@example.com", screen.Replace("\u200B", ""));
            Assert.Contains("● ● ● ● ● ● ● ●", screen);
        }

        [Fact]
        public async Task LoginDetailsThatCannotLoadShowTheErrorView()
        {
            var server = await StandInServer.StartAsync(SignedInServices.SampleData);
            await using var phone = await StartAtMoreAsync(new DeviceOptions { Server = server });
            // Stopping the server once More is shown makes the login details request fail.
            await server.DisposeAsync();

            var screen = phone.Until("tap Login details", "Sorry");

            Assert.Contains("Sorry, you can’t view your login details right now", screen);
            Assert.DoesNotContain("● ●", screen);
        }

        [Fact]
        public async Task ChangedEmailShowsInLoginDetails()
        {
            await using var phone = await StartAtMoreAsync();
            LoginDetails(phone);

            phone.Run("tap Email address", "type New email address alex.new@example.com", "type Confirm new email address alex.new@example.com",
                "tap OK, next", "type Password " + SignedInServices.Password);
            // Waits for the snackbar confirming the change, then checks that the page shows the
            // new email.
            var screen = phone.Until("tap Submit", "snackbar");

            Assert.Contains("page LoginDetailsPage", screen);
            Assert.Contains("alex.new@example.com", screen.Replace("\u200B", ""));
            Assert.Contains("Successfully updated email address", screen);
        }

        [Fact]
        public async Task ChangeEmailRefusesBadEmailsAndGivesTheServersAnswers()
        {
            await using var phone = await StartAtMoreAsync();
            LoginDetails(phone);
            phone.Run("tap Email address");

            // The first email has an incomplete domain and the confirmation differs, so both
            // errors show and the button stays disabled.
            var screen = phone.Run("type New email address alex.new@example", "type Confirm new email address alex.other@example.com");
            Assert.Contains("error: Email address must include @", screen);
            Assert.Contains("error: Please confirm your new email address. Email addresses must match.", screen);
            Assert.Contains("<OK, next> [disabled]", screen);

            phone.Run("type New email address sam.taylor@example.com", "type Confirm new email address sam.taylor@example.com");
            // Changing only the first field after both had matched brings the mismatch error back.
            screen = phone.Run("type New email address sam.tailor@example.com");
            Assert.Contains("error: Please confirm your new email address. Email addresses must match.", screen);
            Assert.Contains("<OK, next> [disabled]", screen);
            phone.Run("type New email address sam.taylor@example.com", "tap OK, next");
            // This address belongs to the other sample user, so the server refuses it even with
            // the right password.
            Assert.Contains("Email address already in use", phone.Run("type Password " + SignedInServices.Password, "tap Submit"));
            // Dismissing the alert clears the password field.
            Assert.Contains("[Password: ]", phone.Run("answer OK"));
            Assert.Contains("Incorrect password", phone.Run("type Password wrong-1", "tap Submit"));
            Assert.Contains("[Password: ]", phone.Run("answer OK"));
            phone.Run("type Password wrong-2", "tap Submit", "answer OK");
            // After a third wrong password in a row, the change is refused outright.
            Assert.Contains("You can’t update your email address right now", phone.Run("type Password wrong-3", "tap Submit"));
        }

        [Fact]
        public async Task ChangedPasswordIsTheOneToSignInWith()
        {
            // The server is disposed only at the end, so it outlives the first phone and keeps the
            // changed password for the second.
            await using var server = await StandInServer.StartAsync(SignedInServices.SampleData);
            // The inner using disposes the first phone before the second starts against the same
            // server.
            await using (var phone = await StartAtMoreAsync(new DeviceOptions { Server = server }))
            {
                LoginDetails(phone);
                phone.Run("tap Password", "type Current password wrong-one");
                Assert.Contains("Incorrect password", phone.Run("tap OK, next"));
                phone.Run("answer OK", "type Current password " + SignedInServices.Password);
                Assert.Contains("Please create a new password.", phone.Run("tap OK, next"));
                // A different confirmation keeps Submit disabled and shows the mismatch error.
                var screen = phone.Run("type New password " + NewPassword, "type Confirm password Fresh-2026");
                Assert.Contains("error: The passwords don’t match", screen);
                Assert.Contains("<Submit> [disabled]", screen);
                phone.Run("type Confirm password " + NewPassword);
                Assert.Contains("Successfully updated password", phone.Until("tap Submit", "snackbar"));
            }

            await using var other = await DeviceHost.StartAsync(new DeviceOptions { Server = server });
            other.Until("screen", "<Log in>");
            other.Run("tap Log in", "tap Accept and continue");
            // The old password is now refused, and the new one leads on to the PIN page.
            Assert.Contains("Incorrect email or password", other.Run($"signin {SignedInServices.Email} {SignedInServices.Password}"));
            Assert.Contains("page EnterPinPage", other.Run($"signin {SignedInServices.Email} {NewPassword}"));
        }

        [Fact]
        public async Task NotificationSwitchesAreStoredAndSentAsTags()
        {
            await using var phone = await StartAtMoreAsync();

            // Meter reading is toggled twice and bills once, then the page is left and reopened so
            // it reads the stored state.
            var screen = phone.Run("tap Notifications", "toggle Meter reading notifications", "toggle Notifications about my bills",
                "toggle Meter reading notifications", "back", "tap Notifications");

            Assert.Contains("(on) Meter reading notifications", screen);
            Assert.Contains("(off) Notifications about my bills", screen);
            // Only the meter reading switch's tag remains in the stored tags.
            Assert.Equal("Submit", Preferences.Get("NotificationHubTags", ""));

            // The page appears again when the app comes back from the background.
            var again = phone.Run("home", "launch");
            Assert.Contains("(off) Notifications about my bills", again);
            // No error line may appear when the page comes back.
            Assert.DoesNotContain("! error", again);
        }

        [Fact]
        public async Task NotificationsOffOnThePhoneShowTheDeniedPopup()
        {
            await using var phone = await StartAtMoreAsync();
            // Turned off after start-up, so the app finds notifications off when the page opens.
            DeviceOs.NotificationsEnabled = false;

            Assert.Contains("(off) Meter reading notifications", phone.Run("tap Notifications"));
            var screen = phone.Run("toggle Meter reading notifications");

            Assert.Contains("Unfortunately you have app notifications turned off in your phone.", screen);
            // The switch stays off after the denied popup.
            Assert.Contains("(off) Meter reading notifications", screen);
        }

        [Fact]
        public async Task AnalyticsSwitchStopsAnalyticsAndRemovesTheLogId()
        {
            await using var phone = await StartAtMoreAsync();
            var config = new AppConfiguration();
            // The log id is read before the page opens, so the check below shows that opening the
            // page changes nothing.
            var logId = config.LogId;

            // Opening the page sets the switch to the stored value, which changes nothing.
            Assert.Contains("(on) Allow GARRILIX to use performance cookies", phone.Run("tap Privacy settings"));
            Assert.Equal(logId, config.LogId);

            // The page appears again after the privacy policy in the browser.
            Assert.Contains("handed to browser: https://app.example/about-us/legal/mobile-app-privacy-policy", phone.Run("tap Privacy Policy page."));
            var again = phone.Run("back");
            Assert.Contains("(on) Allow GARRILIX to use performance cookies", again);
            Assert.DoesNotContain("! error", again);

            phone.Run("toggle Allow GARRILIX to use performance cookies");
            // The toggle itself records the opt-out event. The count is taken here so the check
            // after back shows that leaving the page adds no events.
            var events = AppCenterRecord.Events.Count;
            phone.Run("back");

            // Opting out leaves the stored log id empty.
            Assert.Equal("", config.LogId);
            Assert.Equal("Analytics_OptOut", AppCenterRecord.Events.Last().Name);
            Assert.Equal(events, AppCenterRecord.Events.Count);

            // With no log id, sharing it does nothing.
            Assert.DoesNotContain("Diagnostic Report Created", phone.Run("tap Share log ID"));
        }

        [Fact]
        public async Task TermsAndConditionsShow()
        {
            await using var phone = await StartAtMoreAsync();

            var screen = phone.Run("tap Terms and conditions");

            Assert.Contains("page TermsAndConditionsPage", screen);
            Assert.Contains("By accessing and using", screen);
        }

        [Fact]
        public async Task AddAnotherAccountOpensThePortal()
        {
            await using var phone = await StartAtMoreAsync();

            Assert.Contains("page AddAnotherAccountPage", phone.Run("tap Add another account"));
            var screen = phone.Run("tap Go to portal.example");

            Assert.Contains("-- handed to browser: https://account.example/your-products/add-product", screen);
        }

        [Fact]
        public async Task ContactUsAndTheLinksOpenInTheBrowser()
        {
            await using var phone = await StartAtMoreAsync();

            Assert.Contains("-- handed to browser: https://energy-supplier.example/help/contact-us?utm_campaign=ge_talvetro_app", phone.Run("tap Contact us"));
            Assert.Contains("-- handed to browser: https://account.example/your-details", phone.Run("back", "tap Your details"));
            Assert.Contains("-- handed to browser: https://energy-supplier.example/about-us/legal/mobile-app-privacy-policy", phone.Run("back", "tap Privacy policy"));
        }

        [Fact]
        public async Task ShareLogIdCopiesItToTheClipboard()
        {
            await using var phone = await StartAtMoreAsync();
            // The log id is taken from the More page text, as the word characters after "Log Id:
            // ".
            var logId = Regex.Match(phone.Screen(), @"Log Id: (\w+)").Groups[1].Value;

            var screen = phone.Run("tap Share log ID");

            Assert.Contains("Diagnostic Report Created", screen);
            Assert.Contains($"Your LogId is {logId}, and has been copied to the clipboard", screen);
            // The clipboard must hold the same id the page showed.
            Assert.Equal(logId, Phone.ClipboardText);
        }

        /// <summary>A first run on the day the prompt is due: asked twice on earlier days, the last yesterday.</summary>
        private static async Task<DeviceHost> StartAtPromptAsync()
        {
            // The new home folder is set on Phone first, so the settings written next and the
            // phone started after them use the same folder.
            var home = Steps.NewHome();
            Phone.HomeFolder = home;
            // A count of 2 and a date one day back match the state the summary describes; the
            // instance itself is not kept.
            new AppConfiguration { RateTheAppCount = 2, RateTheAppDate = DateTime.Now.AddDays(-1) };
            var phone = await Steps.StartAtDashboardAsync(new DeviceOptions { HomeFolder = home });
            // The prompt is checked on the Usage tab.
            Assert.Contains("Enjoying the app?", phone.Until("tab Usage", "Enjoying the app?"));
            return phone;
        }

        [Fact]
        public async Task RatingTheAppOpensTheStoreAndTheQuestionStops()
        {
            await using var phone = await StartAtPromptAsync();

            Assert.Contains("page RateTheAppPositivePopup", phone.Run("tap Yes"));
            var screen = phone.Run("answer Yes of course");

            Assert.Contains("market://details?id=", screen);
            Assert.DoesNotContain("Enjoying the app?", phone.Run("back"));
            // A yes to both questions stores this result.
            Assert.Equal("PositivePositive", new AppConfiguration().RateTheAppResult);
        }

        [Fact]
        public async Task NotEnjoyingTheAppOpensTheSurvey()
        {
            await using var phone = await StartAtPromptAsync();

            Assert.Contains("page RateTheAppNegativePopup", phone.Run("tap Not really"));
            var screen = phone.Run("answer Yes");

            Assert.Contains("-- handed to browser: https://surveys.example/survey/", screen);
            // A no to enjoying the app, then a yes to the survey, stores this result.
            Assert.Equal("NegativePositive", new AppConfiguration().RateTheAppResult);
        }
    }
}
