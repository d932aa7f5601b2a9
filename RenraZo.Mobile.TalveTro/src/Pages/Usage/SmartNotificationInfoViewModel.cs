/*
 * Backs a yes/no popup about smart notifications, where each answer logs an analytics event, pops
 * the popup stack, then enables or cancels smart notifications. Both commands deliver their
 * results on the main-thread scheduler, and exceptions from either go to the error reporter. Only
 * the No path then pushes a follow-up popup.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.PushNotifications;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    public class SmartNotificationInfoViewModel : ReactiveObject
    {
        private readonly ISmartNotificationService _smartNotificationService;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IAnalyticsTracker _analyticsTracker;

        public ReactiveCommand<Unit, Unit> Yes { get; protected set; }
        public ReactiveCommand<Unit, Unit> No { get; protected set; }

        public SmartNotificationInfoViewModel(
            ISmartNotificationService smartNotificationService,
            IErrorReporter errorReporter,
            ISchedulerProvider schedulerProvider,
            IStateAwarePopups stateAwarePopups,
            IAnalyticsTracker analyticsTracker)
        {
            _smartNotificationService = smartNotificationService;
            _schedulerProvider = schedulerProvider;
            _stateAwarePopups = stateAwarePopups;
            _analyticsTracker = analyticsTracker;

            Yes = ReactiveCommand.CreateFromTask(OnYes, outputScheduler: _schedulerProvider.MainThread);
            // Subscribing to ThrownExceptions sends command failures to the error reporter;
            // ReactiveUI rethrows unobserved command exceptions through its default handler.
            Yes.ThrownExceptions.Subscribe(errorReporter.TrackError);

            No = ReactiveCommand.CreateFromTask(OnNo, outputScheduler: _schedulerProvider.MainThread);
            No.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        private async Task OnYes()
        {
            _analyticsTracker.TrackEvent("SmartNotifications_Yes");
            // The pop is awaited before enabling, so the popup closes even if initialisation then
            // throws.
            await _stateAwarePopups.PopAsync();
            _smartNotificationService.InitialiseSmartNotifications();
        }

        private async Task OnNo()
        {
            _analyticsTracker.TrackEvent("SmartNotifications_No");
            await _stateAwarePopups.PopAsync();
            _smartNotificationService.CancelSmartNotifications(true);
            // This runs only after cancelling returns, so a throw from CancelSmartNotifications
            // means no follow-up popup appears.
            await _stateAwarePopups.PushAsync("SmartNotificationCancelPopup", true);
        }
    }
}
