/*
 * Gives the popup the start and end messages of the planned outage the service status controller
 * holds now, and a command that acknowledges it through the controller.
 */
using System;
using System.Reactive;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.ServiceStatus
{
    /// <summary>
    /// Announces the planned outage the service status controller last showed; "OK" acknowledges
    /// it, so the same outage is not announced again.
    /// </summary>
    public class PlannedServiceOutagePopupViewModel : ReactiveObject
    {
        private readonly IServiceStatusController _serviceStatusController;

        /// <summary>
        /// Read on each get; both messages are null when the controller holds no outage.
        /// </summary>
        public string StartDescription => _serviceStatusController.PlannedServiceOutage?.GetStartMessage();

        public string EndDescription => _serviceStatusController.PlannedServiceOutage?.GetEndMessage();

        public ReactiveCommand<Unit, Unit> Acknowledge { get; }

        public PlannedServiceOutagePopupViewModel(IErrorReporter errorReporter, ISchedulerProvider schedulerProvider,
            IServiceStatusController serviceStatusController)
        {
            _serviceStatusController = serviceStatusController;

            // Failures of the acknowledgement are only reported to the error reporter, and the
            // popup is not told of them.
            Acknowledge = ReactiveCommand.CreateFromTask(_serviceStatusController.AcknowledgeServiceOutage, outputScheduler: schedulerProvider.MainThread);
            Acknowledge.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }
    }
}
