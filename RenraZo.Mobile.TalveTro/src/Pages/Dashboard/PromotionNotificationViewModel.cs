/*
 * Backs a dismissible popup whose only action is closing itself. The Close command runs
 * CloseAsync, which pops the current popup through the state-aware popup service and delivers its
 * results on the main-thread scheduler. Any exception from the pop is forwarded to the error
 * reporter instead of going unhandled.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public class PromotionNotificationViewModel : ReactiveObject 
    {
        public ReactiveCommand<Unit, Unit> Close { get; }
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IErrorReporter _errorReporter;
        private readonly ISchedulerProvider _schedulerProvider;

        public PromotionNotificationViewModel(

            IStateAwarePopups stateAwarePopups,
            IErrorReporter errorReporter,
            ISchedulerProvider schedulerProvider
        )
        {
            _stateAwarePopups = stateAwarePopups;
            _errorReporter = errorReporter;
            _schedulerProvider = schedulerProvider;

            Close = ReactiveCommand.CreateFromTask(
                _ => CloseAsync(),
                outputScheduler: _schedulerProvider.MainThread);

            // Without this subscription, ReactiveUI sends command exceptions to its default
            // exception handler, which throws them and can crash the app.
            Close.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        private async Task CloseAsync()
        {
            await _stateAwarePopups.PopAsync();
        }
    }
}
