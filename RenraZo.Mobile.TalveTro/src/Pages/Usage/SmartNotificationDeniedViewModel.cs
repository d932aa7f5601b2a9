/*
 * Backs a popup with two commands: one dismisses the popup and then opens the app's settings, the
 * other only dismisses it. Both are ReactiveUI commands that run async work and deliver their
 * results on the main thread.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.AppSettings;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    public class SmartNotificationDeniedViewModel : ReactiveObject
    {
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IAppSettingsHelper _appSettingsHelper;
        private readonly IAnalyticsTracker _analyticsTracker;
        
        public ReactiveCommand<Unit, Unit> GoToSettings { get; protected set; }
        public ReactiveCommand<Unit, Unit> Close { get; protected set; }

        public SmartNotificationDeniedViewModel(IErrorReporter errorReporter, ISchedulerProvider schedulerProvider, IStateAwarePopups stateAwarePopups, IAppSettingsHelper appSettingsHelper, IAnalyticsTracker analyticsTracker)
        {
            _stateAwarePopups = stateAwarePopups;
            _appSettingsHelper = appSettingsHelper;
            _analyticsTracker = analyticsTracker;

            GoToSettings = ReactiveCommand.CreateFromTask(_ => OnGoToSettings(), outputScheduler: schedulerProvider.MainThread);
            // Subscribing to ThrownExceptions sends command failures to the error reporter;
            // ReactiveUI would otherwise pass them to its default exception handler.
            GoToSettings.ThrownExceptions.Subscribe(errorReporter.TrackError);

            Close = ReactiveCommand.CreateFromTask(_ => OnClose(), outputScheduler: schedulerProvider.MainThread);
            Close.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        private async Task OnGoToSettings()
        {
            // Awaiting the pop means the popup is fully removed before the settings screen opens,
            // so the two steps never overlap.
            await _stateAwarePopups.PopAsync();
            
            _appSettingsHelper.OpenAppSettings();
        }

        private async Task OnClose()
        {
            await _stateAwarePopups.PopAsync();
        }
    }
}
