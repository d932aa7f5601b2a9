/*
 * Shows the direct-debit review Forms page as a dialog over the current activity.
 */
using RenraZo.Mobile.TalveTro.Pages.Shared;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    public class DirectDebitReviewDialogFragment : XamarinFormsDialogFragment<DirectDebitReviewPage, DirectDebitReviewPageModel>
    {
    }
}
