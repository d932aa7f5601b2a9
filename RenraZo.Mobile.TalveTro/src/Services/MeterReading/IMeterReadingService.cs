/*
 * Declares shared meter-reading state: the selected register view model and the torch's on,
 * permission-denied and accessibility-text settings.
 */
using RenraZo.Mobile.TalveTro.Pages.Readings;

namespace RenraZo.Mobile.TalveTro.Services.MeterReading
{
    public interface IMeterReadingService
    {
        SmrRegisterViewModel SelectedRegisterViewModel { get; set; }

        string TorchAccessibilityText { get; set; }

        bool TorchIsOn { get; set; }

        bool TorchPermissionDenied { get; set; }
    }
}
