using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Xamarin.Infrastructure;

namespace RenraZo.Mobile.TalveTro.Framework
{
    public interface IReportIssueService
    {
        /// <summary>
        /// Marks this moment in the app's log under the user's log id, which the user then quotes
        /// to support.
        /// </summary>
        void CreateDiagnosticRecord();
    }

    public class ReportIssueService : IReportIssueService
    {
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IAppConfiguration _appConfiguration;

        public ReportIssueService(IAnalyticsTracker analyticsTracker, IAppConfiguration appConfiguration)
        {
            _analyticsTracker = analyticsTracker;
            _appConfiguration = appConfiguration;
        }

        public void CreateDiagnosticRecord()
        {
            _analyticsTracker.TrackEvent("DiagnosticRecord", "LogId", _appConfiguration.LogId ?? string.Empty);
        }
    }
}
