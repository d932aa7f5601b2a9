/*
 * Checks that sending the app to the background with "home" and bringing it back with "launch"
 * closes an open promotion popup and cancels an open confirm dialog, leaving the More page in
 * place.
 */
using System.Threading.Tasks;
using TalveTro.Device;
using Xunit;

namespace TalveTro.Tests.Jobs
{
    public class LifecycleTests
    {
        [Fact]
        public async Task APopupOpenWhenTheAppGoesToTheBackgroundIsClosedWhenItComesBack()
        {
            await using var phone = await DeviceHost.StartAsync();
            phone.FirstRun();
            phone.Until("tab More", "page MorePage");
            Assert.Contains("Using the app just got easier", phone.Until("tap What’s new?", "page PromotionNotificationPopup"));

            phone.Run("home");

            // The popup opened before going to the background is gone after launch.
            Assert.DoesNotContain("page PromotionNotificationPopup", phone.Run("launch"));
        }

        [Fact]
        public async Task AnAlertOpenWhenTheAppGoesToTheBackgroundIsCancelledWhenItComesBack()
        {
            await using var phone = await DeviceHost.StartAsync();
            phone.FirstRun();
            phone.Until("tab More", "page MorePage");
            Assert.Contains("-- confirm", phone.Until("tap Log out", "-- confirm"));

            phone.Run("home");

            var screen = phone.Run("launch");
            Assert.DoesNotContain("-- confirm", screen);
            // Cancelling the log-out confirm leaves the app on the More page.
            Assert.Contains("page MorePage", screen);
        }
    }
}
