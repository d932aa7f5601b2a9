using System;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    /// <summary>
    /// Tells the caches when their data stops being valid: the user logged out, another site was
    /// selected, or a meter reading was sent.
    /// </summary>
    public interface ICacheController
    {
        IObservable<ResetUserData> ResetUserDataNotifications { get; }

        IObservable<ResetSiteData> ResetSiteDataNotifications { get; }

        IObservable<MeterReadingSubmitted> MeterReadingSubmittedNotifications { get; }

        void ResetUserData();

        void ResetSiteData();

        void OnSubmitMeterReading();
    }
}
