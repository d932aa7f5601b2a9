/*
 * Hosts the tariff details page and its page model in a dialog fragment.
 */
using RenraZo.Mobile.TalveTro.Pages.Shared;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    public class TariffDetailsDialogFragment : XamarinFormsDialogFragment<TariffDetailsPage, TariffDetailsPageModel>
    {
    }
}
