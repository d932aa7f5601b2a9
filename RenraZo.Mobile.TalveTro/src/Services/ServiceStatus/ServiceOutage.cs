using System;
using RenraZo.Mobile.TalveTro.Extensions;
using RenraZo.Mobile.TalveTro.Services.Queries;

namespace RenraZo.Mobile.TalveTro.Services.ServiceStatus
{
    /// <summary>
    /// A service's status alert: whether one is set, and whether it is in force now (started and
    /// not ended). Times come in UTC and are shown in UK time.
    /// </summary>
    public class ServiceOutage
    {
        public static readonly ServiceOutage None = new ServiceOutage(null);

        public ServiceOutage(StatusAlert statusAlert)
        {
            AlertIsSet = !string.IsNullOrEmpty(statusAlert?.AlertType);
            Type = string.Equals(statusAlert?.AlertType, nameof(OutageType.Planned), StringComparison.OrdinalIgnoreCase)
                ? OutageType.Planned
                : OutageType.Unplanned;
            StartDate = statusAlert?.AlertStartDate;
            EndDate = statusAlert?.AlertEndDate;
        }

        public bool AlertIsSet { get; }

        public OutageType Type { get; }

        public DateTime? StartDate { get; }

        public DateTime? EndDate { get; }

        public bool IsActive => AlertIsSet
                                && (StartDate == null || StartDate <= DateTime.UtcNow)
                                && (EndDate == null || EndDate > DateTime.UtcNow);

        /// <summary>
        /// Set but not started yet.
        /// </summary>
        public bool IsForthcoming => AlertIsSet && StartDate > DateTime.UtcNow;

        public string GetStartMessage() => Format(StartDate);

        public string GetEndMessage() => Format(EndDate);

        private static string Format(DateTime? utc)
        {
            return utc == null
                ? string.Empty
                : DateTime.SpecifyKind(utc.Value, DateTimeKind.Utc).GetLondonTimeFromUtc().GetDateAndTimeString();
        }
    }
}
