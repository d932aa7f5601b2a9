using System;
using ReactiveUI;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
    public partial class NotificationsPageModel
    {
        /// <summary>
        /// One command per switch, each saving its setting and (un)registering its notifications;
        /// they run on the main thread because a refused switch is turned back off.
        /// </summary>
        private void SetCommands()
        {
            UpdateMeterReadingToggle = ReactiveCommand.CreateFromTask<bool>(UpdateMeterReadingToggleAsync, outputScheduler: _schedulerProvider.MainThread);
            UpdateMeterReadingToggle.ThrownExceptions.Subscribe(_errorReporter.TrackError);
            UpdateBillReadingToggle = ReactiveCommand.CreateFromTask<bool>(UpdateBillReadingToggleAsync, outputScheduler: _schedulerProvider.MainThread);
            UpdateBillReadingToggle.ThrownExceptions.Subscribe(_errorReporter.TrackError);
            UpdateSmartReadingToggle = ReactiveCommand.CreateFromTask<bool>(UpdateSmartReadingToggleAsync, outputScheduler: _schedulerProvider.MainThread);
            UpdateSmartReadingToggle.ThrownExceptions.Subscribe(_errorReporter.TrackError);
        }
    }
}
