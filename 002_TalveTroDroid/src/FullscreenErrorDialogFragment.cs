using RenraZo.Mobile.TalveTro.Pages.FullscreenError;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    public class FullscreenErrorDialogFragment : XamarinFormsDialogFragment<FullscreenErrorPage, FullscreenErrorPageModel>
    {
    }
}
