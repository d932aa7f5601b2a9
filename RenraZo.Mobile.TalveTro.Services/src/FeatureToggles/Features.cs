/*
 * Feature names passed to IFeatureToggles.IsEnabled. Each value equals its constant's name through
 * nameof, so DirectDebitReview is the string "DirectDebitReview".
 */
namespace RenraZo.Mobile.TalveTro.Services.FeatureToggles
{
    public static class Features
    {
        public const string SubmitMeterReading = nameof(SubmitMeterReading);
        public const string DialMeterScanning = nameof(DialMeterScanning);
        public const string ServiceOutage = nameof(ServiceOutage);
        public const string MigrationCheck = nameof(MigrationCheck);
        public const string DirectDebitReview = nameof(DirectDebitReview);
        public const string LoginDetails = nameof(LoginDetails);
    }
}
