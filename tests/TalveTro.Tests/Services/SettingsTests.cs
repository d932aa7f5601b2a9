/*
 * Checks feature toggles read from environment variables, and which AppConfiguration values Clear
 * resets and which it keeps. The constructor gives each test a new home folder under the temp
 * path.
 */
using System;
using System.IO;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.FeatureToggles;
using Xamarin.Essentials;
using Xunit;

namespace TalveTro.Tests.Services
{
    public class SettingsTests
    {
        public SettingsTests()
        {
            Phone.HomeFolder = Path.Combine(Path.GetTempPath(), "talvetro-tests", Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// With the variable unset, the caller's default (true) wins. "FALSE" gives false despite a
        /// true default, so the value is read regardless of letter case.
        /// </summary>
        [Theory]
        [InlineData(null, true, true)]
        [InlineData("FALSE", true, false)]
        public void FeatureTogglesFallBackToTheCallersDefault(string setting, bool defaultValue, bool expected)
        {
            Environment.SetEnvironmentVariable("FeatureLoginDetails", setting);

            Assert.Equal(expected, new FeatureToggles().IsEnabled("LoginDetails", defaultValue));
            Environment.SetEnvironmentVariable("FeatureLoginDetails", null);
        }

        [Fact]
        public void ClearForgetsTheUserButKeepsPrivacyAndNotificationChoices()
        {
            var configuration = new AppConfiguration
            {
                UserHasCompletedFirstRun = true,
                LastSelectedSite = "site-1",
                UserHasAcceptedUpdatedPrivacy = true,
                BillNotificationEnabled = false
            };
            configuration.SetupLogId();
            // LogId is seven characters drawn from digits and the upper-case letters without I, O
            // and Z.
            Assert.Matches("^[0-9A-HJ-NP-Y]{7}$", configuration.LogId);

            // Clear resets the first-run flag, the last site and the log id. Privacy acceptance
            // stays true and the bill notification choice stays false.
            configuration.Clear();

            Assert.False(configuration.UserHasCompletedFirstRun);
            Assert.Null(configuration.LastSelectedSite);
            Assert.Equal(string.Empty, configuration.LogId);
            Assert.True(configuration.UserHasAcceptedUpdatedPrivacy);
            Assert.False(configuration.BillNotificationEnabled);
        }
    }
}
