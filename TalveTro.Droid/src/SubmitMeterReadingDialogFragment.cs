/*
 * Hosts the meter reading submission page and its page model in a dialog fragment.
 */
using RenraZo.Mobile.TalveTro.Pages.Readings;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    public class SubmitMeterReadingDialogFragment : XamarinFormsDialogFragment<SubmitMeterReadingPage, SubmitMeterReadingPageModel>
    {
    }
}
