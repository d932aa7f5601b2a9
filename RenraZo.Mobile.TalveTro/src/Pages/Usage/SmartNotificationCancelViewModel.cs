/*
 * Backs a popup whose single Close command pops the current state-aware popup, routing any failure
 * to the error reporter.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using Autofac;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    public class SmartNotificationCancelViewModel : ReactiveObject
    {
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IAnalyticsTracker _analyticsTracker;

        public ReactiveCommand<Unit, Unit> Close { get; protected set; }

        public SmartNotificationCancelViewModel(
            IErrorReporter errorReporter,
            ISchedulerProvider schedulerProvider,
            IStateAwarePopups stateAwarePopups,
            IAnalyticsTracker analyticsTracker)
        {
            _stateAwarePopups = stateAwarePopups;
            _analyticsTracker = analyticsTracker;

            // A null canExecute keeps Close always enabled; results and state changes are
            // delivered on the main-thread scheduler.
            Close = ReactiveCommand.CreateFromTask(_ => OnClose(), null, schedulerProvider.MainThread);
            // Observing ThrownExceptions keeps a failed PopAsync from reaching ReactiveUI's
            // default handler, which rethrows.
            Close.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        private async Task OnClose()
        {
            await _stateAwarePopups.PopAsync();
        }
    }
}
