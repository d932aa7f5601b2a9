/*
 * Shows the site selection page as a dialog fragment, and its page model closes it by dismissing
 * the fragment.
 */
using Android.OS;
using Android.Views;
using RenraZo.Mobile.TalveTro.Pages.SiteSelection;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    public class SiteSelectionDialogFragment : XamarinFormsDialogFragment<SiteSelectionPage, SiteSelectionPageModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // This is set before the base builds the view, so the page model's close call can
            // dismiss this dialog.
            ViewModel.CloseTarget = Dismiss;
            return base.OnCreateView(inflater, container, savedInstanceState);
        }
    }
}
