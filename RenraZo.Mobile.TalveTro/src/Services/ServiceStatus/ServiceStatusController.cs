/*
 * Asks the status query about several back-end services and turns each answer into a
 * ServiceOutage. An errored answer is reported and becomes ServiceOutage.None, whose IsActive is
 * false, so callers go ahead. The bills and smart answers are also kept in reactive properties.
 * For planned outages, SignalForthcomingOutage emits on PlannedServiceOutageNotifications,
 * ShowPlannedServiceOutagePopup stores the outage and shows the popup, and
 * AcknowledgeServiceOutage records the outage's start so the same start is not signalled again.
 * Interrupted holds the last IInterrupted handed to an outage or meter-submission check, and each
 * check overwrites it.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.ServiceStatus;
using RenraZo.Mobile.TalveTro.Pages.StaticMeterRead;
using RenraZo.Mobile.TalveTro.Services.FeatureToggles;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Services.ServiceStatus
{
    /// <summary>
    /// Reads the services' status alerts. An outage in force on sign-in holds the operation back
    /// behind the outage screen, whose refresh resumes it through the IInterrupted; a planned
    /// outage still to come is announced once. A status that cannot be read counts as no outage.
    /// </summary>
    public class ServiceStatusController : ReactiveObject, IServiceStatusController
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IServiceStatusQuery _serviceStatusQuery;
        private readonly IView _navigationService;
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IFeatureToggles _featureToggles;
        private readonly IServiceLocator _serviceLocator;
        private readonly Subject<ServiceOutage> _plannedServiceOutageNotifications = new Subject<ServiceOutage>();
        /// <summary>
        /// Set by ShowPlannedServiceOutagePopup and read back through PlannedServiceOutage and by
        /// AcknowledgeServiceOutage.
        /// </summary>
        private ServiceOutage _plannedServiceOutage;
        /// <summary>
        /// Compared by value: a planned outage with a different start is announced again, while one
        /// with the acknowledged start is not.
        /// </summary>
        private DateTime? _acknowledgedOutageStart;

        [Reactive]
        public ServiceOutage SmartServiceStatus { get; private set; } = ServiceOutage.None;

        [Reactive]
        public ServiceOutage MeridioServiceStatus { get; private set; } = ServiceOutage.None;

        public IInterrupted Interrupted { get; private set; }

        public IObservable<ServiceOutage> PlannedServiceOutageNotifications => _plannedServiceOutageNotifications;

        public ServiceOutage PlannedServiceOutage => _plannedServiceOutage;

        public ServiceStatusController(IErrorReporter errorReporter, IServiceStatusQuery serviceStatusQuery, IView navigationService,
            IStateAwarePopups stateAwarePopups, IFeatureToggles featureToggles, IServiceLocator serviceLocator = null)
        {
            _errorReporter = errorReporter;
            _serviceStatusQuery = serviceStatusQuery;
            _navigationService = navigationService;
            _stateAwarePopups = stateAwarePopups;
            _featureToggles = featureToggles;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;
        }

        /// <summary>
        /// Only the bills and smart checks store their result in a property; the others just return
        /// it.
        /// </summary>
        public Task<ServiceOutage> GetMobileLogOnStatus() => GetStatus(ServiceName.MobileLogon);

        public async Task<ServiceOutage> GetBillsStatus() => MeridioServiceStatus = await GetStatus(ServiceName.Bills);

        public Task<ServiceOutage> GetPaymentsStatus() => GetStatus(ServiceName.Payments);

        public async Task<ServiceOutage> GetSmartStatus() => SmartServiceStatus = await GetStatus(ServiceName.Smart);

        public Task<ServiceOutage> GetOjbStatus() => GetStatus(ServiceName.JobBooking);

        public Task<ServiceOutage> GetBackEndServiceStatus() => GetStatus(ServiceName.BackEndService);

        private async Task<ServiceOutage> GetStatus(ServiceName serviceName)
        {
            var response = await _serviceStatusQuery.GetServiceStatus(serviceName);
            // The tracked error names the service and carries the query's message.
            if (response.IsErrored)
                _errorReporter.TrackError(new Exception($"Service status of {serviceName}: {response.ErrorMessage}"));
            return response.IsErrored ? ServiceOutage.None : new ServiceOutage(response.Result);
        }

        public async Task PerformMobileLogonCheck(Func<Task> operation, IInterrupted interrupted)
        {
            // With the toggle off, no status is queried and the operation simply runs.
            if (!_featureToggles.IsEnabled("ServiceOutage", true))
            {
                await operation();
                return;
            }

            var status = await GetMobileLogOnStatus();
            // When an outage is in force the operation is not run here; the outage screen holds
            // the IInterrupted for resuming it.
            if (status.IsActive)
            {
                ShowServiceOutage(status, interrupted);
                return;
            }

            // The forthcoming planned outage is signalled before the operation starts.
            SignalForthcomingOutage(status);
            await operation();
        }

        /// <summary>
        /// While meter submissions are down, the static meter-read guidance takes the place of the
        /// modal page that needs them; its "check service" resumes through the IInterrupted.
        /// </summary>
        public async Task PerformMeterSubmissionCheck(IInterrupted interrupted)
        {
            var status = await GetBackEndServiceStatus();
            if (!status.IsActive)
                return;

            // The current modal is popped before the static meter-read page is pushed, so that
            // page takes the modal's place.
            Interrupted = interrupted;
            await _navigationService.PopModal();
            await _navigationService.PushPage(_serviceLocator.GetInstance<StaticMeterReadPageModel>());
        }

        public void ShowServiceOutage(ServiceOutage serviceOutage, IInterrupted interrupted)
        {
            // Interrupted and the page's Outage are updated even when the page is already shown;
            // only the push is skipped.
            Interrupted = interrupted;
            var outagePageModel = _serviceLocator.GetInstance<ServiceOutagePageModel>();
            outagePageModel.Outage = serviceOutage;
            if (!outagePageModel.IsShown)
                _navigationService.PushModal(outagePageModel).SubscribeSafeErrorReporting();
        }

        public async Task HideServiceOutage()
        {
            // The modal is popped only when the outage page reports it is shown, so no other modal
            // is popped by mistake.
            if (_serviceLocator.GetInstance<ServiceOutagePageModel>().IsShown)
                await _navigationService.PopModal();
        }

        /// <summary>
        /// Announces a planned outage that has not started, unless it was acknowledged already.
        /// </summary>
        public void SignalForthcomingOutage(ServiceOutage serviceOutage)
        {
            // Unplanned outages are never announced. A null StartDate fails IsForthcoming, so an
            // outage without a start is never announced either.
            if (serviceOutage.Type == OutageType.Planned && serviceOutage.IsForthcoming && serviceOutage.StartDate != _acknowledgedOutageStart)
                _plannedServiceOutageNotifications.OnNext(serviceOutage);
        }

        public async Task<Unit> ShowPlannedServiceOutagePopup(ServiceOutage plannedServiceOutage)
        {
            _plannedServiceOutage = plannedServiceOutage;
            // The outage is stored even when the popup is already shown, but no second popup is
            // pushed.
            if (!_stateAwarePopups.IsPopupShown(ViewModelLocator.PlannedServiceOutagePageKey))
                await _stateAwarePopups.PushAsync(ViewModelLocator.PlannedServiceOutagePageKey, true);
            return Unit.Default;
        }

        public async Task<Unit> AcknowledgeServiceOutage()
        {
            // With no stored outage the acknowledged start becomes null; the popup is popped
            // either way.
            _acknowledgedOutageStart = _plannedServiceOutage?.StartDate;
            await _stateAwarePopups.PopAsync();
            return Unit.Default;
        }
    }
}
