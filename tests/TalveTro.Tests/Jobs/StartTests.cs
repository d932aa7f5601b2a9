/*
 * Checks what the first screen is: Welcome for a new user, and the unlock page for a user whose
 * home folder already records a completed first run and a stored id token.
 */
using System;
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using TalveTro.Device;
using Xamarin.Essentials;
using TalveTro.Tests.Server;
using Xunit;

namespace TalveTro.Tests.Jobs
{
    public class StartTests
    {
        [Fact]
        public async Task NewUserSeesWelcome()
        {
            await using var phone = await DeviceHost.StartAsync();

            var screen = phone.Screen();

            Assert.Contains("page WelcomePage", screen);
            Assert.Contains("<Log in>", screen);
        }

        [Fact]
        public async Task ReturningUserIsAskedToUnlock()
        {
            var home = Steps.NewHome();
            Phone.HomeFolder = home;
            // Set before the start, this flag is stored in the phone's folder and marks the first
            // run as done.
            new AppConfiguration().UserHasCompletedFirstRun = true;
            await SecureStorage.SetAsync("IdToken", "id-token-of-an-earlier-sign-in");

            await using var phone = await DeviceHost.StartAsync(new DeviceOptions { HomeFolder = home });

            Assert.Contains("page AuthenticationPage", phone.Screen());
        }
    }
}
