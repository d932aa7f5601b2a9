/*
 * Declares the status queries, each awaiting a ServiceOutage for one back-end area, along with
 * synchronous Smart and Meridio status properties and the operations that show, hide and
 * acknowledge outages. ShowServiceOutage and both check methods take an IInterrupted. Planned
 * outages come through an observable, can be shown in a popup, and are kept in
 * PlannedServiceOutage.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace RenraZo.Mobile.TalveTro.Services.ServiceStatus
{
    public interface IServiceStatusController
    {
        Task<ServiceOutage> GetMobileLogOnStatus();
        Task<ServiceOutage> GetBillsStatus();
        Task<ServiceOutage> GetPaymentsStatus();
        Task<ServiceOutage> GetSmartStatus();
        ServiceOutage SmartServiceStatus { get; }
        ServiceOutage MeridioServiceStatus { get; }
        Task<ServiceOutage> GetOjbStatus();
        Task<ServiceOutage> GetBackEndServiceStatus();
        void ShowServiceOutage(ServiceOutage serviceOutage, IInterrupted interrupted);
        Task HideServiceOutage();
        IInterrupted Interrupted { get; }
        IObservable<ServiceOutage> PlannedServiceOutageNotifications { get; }
        /// <summary>
        /// The planned outage the popup last announced.
        /// </summary>
        ServiceOutage PlannedServiceOutage { get; }
        /// <summary>
        /// The operation is a Func&lt;Task&gt;, a delegate that does no work until invoked, rather
        /// than an already started task.
        /// </summary>
        Task PerformMobileLogonCheck(Func<Task> operation, IInterrupted interrupted);
        Task PerformMeterSubmissionCheck(IInterrupted interrupted);
        Task<Unit> ShowPlannedServiceOutagePopup(ServiceOutage plannedServiceOutage);
        Task<Unit> AcknowledgeServiceOutage();
        void SignalForthcomingOutage(ServiceOutage serviceOutage);
    }
}
