using System;
using System.IO;
using System.Threading.Tasks;
using TalveTro.Device;
using TalveTro.Tests.Server;
using Xunit;

namespace TalveTro.Tests.Jobs
{
    /// <summary>The steps many jobs start with, done as a user does them on the device host.</summary>
    public static class Steps
    {
        public const string Pin = "2468";
        public const string HomeSite = "12 Orchard Lane, Hollowbrook, HB3 7QT";

        public static string Run(this DeviceHost phone, params string[] commands)
        {
            var screen = "";
            foreach (var command in commands)
                screen = phone.Run(command);
            return screen;
        }

        public static string TypePin(this DeviceHost phone, string pin) =>
            phone.Run($"type Entry1 {pin[0]}", $"type Entry2 {pin[1]}", $"type Entry3 {pin[2]}", $"type Entry4 {pin[3]}");

        /// <summary>A new user's first run, from Welcome to the main screen.</summary>
        public static string FirstRun(this DeviceHost phone, string email = SignedInServices.Email, string password = SignedInServices.Password)
        {
            phone.SignIn(email, password);
            phone.Until(() => phone.TypePin(Pin), "page ConfirmPinPage");
            phone.Until(() => phone.TypePin(Pin), "page FirstRunCompletePage");
            phone.Until("tap Let's go", "activity: MainActivity");
            return phone.Run("screen");
        }

        /// <summary>A new user's first run, then the home site chosen: the dashboard of that site.</summary>
        public static async Task<DeviceHost> StartAtDashboardAsync(DeviceOptions options = null)
        {
            var phone = await DeviceHost.StartAsync(options);
            phone.FirstRun();
            var screen = phone.Screen();
            if (screen.Contains("page SiteSelectionPage"))
                screen = phone.Run("tap " + HomeSite);
            Assert.Contains("page DashboardPage", screen);
            return phone;
        }

        /// <summary>A phone's home folder of its own.</summary>
        public static string NewHome() => Path.Combine(Path.GetTempPath(), "talvetro-tests", Guid.NewGuid().ToString("N"));

        /// <summary>A returning user: a first run on one start, then a new start of the app on the same phone.</summary>
        public static async Task<DeviceHost> StartReturningAsync(DeviceOptions options = null)
        {
            options ??= new DeviceOptions();
            options.HomeFolder ??= NewHome();
            // Each start has a server of its own, as the start command does; the sign-in server's
            // tokens are kept in the phone's folder.
            await (await StartAtDashboardAsync(options)).DisposeAsync();
            return await DeviceHost.StartAsync(options);
        }
    }
}
