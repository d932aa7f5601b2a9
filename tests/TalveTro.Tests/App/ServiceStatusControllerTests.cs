using System;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Autofac;
using RenraZo.Mobile.TalveTro.Pages.ServiceStatus;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using TalveTro.Tests.Server;
using Xunit;

namespace TalveTro.Tests.App
{
    public class ServiceStatusControllerTests
    {
        private class Interrupted : IInterrupted
        {
            public Task<Unit> OnServiceAvailable() => Task.FromResult(Unit.Default);
        }

        /// <summary>The sample data with one sign-in (PLogNoLogn) alert of the given type and hours from now.</summary>
        private static string SignInAlert(string type, int startHours, int endHours) =>
            SignedInServices.SampleDataWith("serviceStatus", $@"[{{ ""serviceName"": ""PLogNoLogn"", ""alertType"": ""{type}"",
                ""alertStartDate"": ""{DateTimeOffset.UtcNow.AddHours(startHours):o}"", ""alertEndDate"": ""{DateTimeOffset.UtcNow.AddHours(endHours):o}"" }}]");

        [Fact]
        public async Task AnOutageInForceHoldsTheOperationBehindTheOutageScreen()
        {
            await using var services = await SignedInServices.StartAsync(SignInAlert("Unplanned", -1, 2));
            var container = AppContainer.Build();
            var controller = container.Resolve<IServiceStatusController>();
            var interrupted = new Interrupted();
            var ran = false;

            await controller.PerformMobileLogonCheck(() => Task.FromResult(ran = true), interrupted);

            Assert.False(ran);
            Assert.Same(interrupted, controller.Interrupted);
            var outagePage = Assert.IsType<ServiceOutagePageModel>(container.Resolve<RecordingView>().Pushed.Single());
            Assert.True(outagePage.Outage.IsActive);
            Assert.True(outagePage.ShowUnplanned);
        }

        [Fact]
        public async Task APlannedOutageToComeIsAnnouncedAndTheOperationRuns()
        {
            await using var services = await SignedInServices.StartAsync(SignInAlert("Planned", 24, 30));
            var container = AppContainer.Build();
            var controller = container.Resolve<IServiceStatusController>();
            var announced = AppContainer.Next(controller.PlannedServiceOutageNotifications);
            var ran = false;

            await controller.PerformMobileLogonCheck(() => Task.FromResult(ran = true), new Interrupted());

            Assert.True(ran);
            Assert.Equal(OutageType.Planned, (await announced).Type);
            Assert.Empty(container.Resolve<RecordingView>().Pushed);
        }
    }
}
