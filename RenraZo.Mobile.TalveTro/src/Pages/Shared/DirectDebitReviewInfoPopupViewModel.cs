/*
 * View model for an info popup whose only action, Close, records an analytics event and then pops
 * the popup through the state-aware popup service. The command's output is delivered on the
 * main-thread scheduler, and any exception it throws goes to the error reporter.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public class DirectDebitReviewInfoPopupViewModel : ReactiveObject
    {
        private readonly ISchedulerProvider   _schedulerProvider;
        private readonly IStateAwarePopups    _stateAwarePopups;
        private readonly IAnalyticsTracker    _analyticsTracker;

        public ReactiveCommand<Unit, Unit> Close { get; protected set; }

        public DirectDebitReviewInfoPopupViewModel(IErrorReporter errorReporter,
                                                   ISchedulerProvider schedulerProvider,
                                                   IStateAwarePopups stateAwarePopups,
                                                   IAnalyticsTracker analyticsTracker)
        {
            _schedulerProvider = schedulerProvider;
            _stateAwarePopups  = stateAwarePopups;
            _analyticsTracker  = analyticsTracker;

            Close = ReactiveCommand.CreateFromTask(_ => OnClose(), outputScheduler: _schedulerProvider.MainThread);
            // ReactiveUI sends unobserved command failures to its default exception handler; this
            // subscription sends them to the error reporter instead.
            Close.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        private async Task OnClose()
        {
            // Tracked before popping, so the event is recorded even if the pop fails.
            _analyticsTracker.TrackEvent("DirectDebitReviewInfo_Close");
            await _stateAwarePopups.PopAsync();
        }
    }
}
