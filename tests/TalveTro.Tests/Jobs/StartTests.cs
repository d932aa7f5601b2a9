using System;
using System.IO;
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using TalveTro.Device;
using Xamarin.Essentials;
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
            var home = Path.Combine(Path.GetTempPath(), "talvetro-tests", Guid.NewGuid().ToString("N"));
            Phone.HomeFolder = home;
            new AppConfiguration().UserHasCompletedFirstRun = true;
            await SecureStorage.SetAsync("IdToken", "id-token-of-an-earlier-sign-in");

            await using var phone = await DeviceHost.StartAsync(new DeviceOptions { HomeFolder = home });

            Assert.Contains("page AuthenticationPage", phone.Screen());
        }
    }
}
