using RenraZo.Mobile.TalveTro.Pages.SiteSelection;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    public class SiteSelectionDialogFragment : XamarinFormsDialogFragment<SiteSelectionPage, SiteSelectionPageModel>
    {
    }
}
