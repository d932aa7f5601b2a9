/*
 * Declares direct debit review operations keyed by account number: review eligibility, fetching
 * the review, ClearAkavacheCache, and showing the review either from a number or from an account
 * view model. It also exposes a busy flag and a migration check.
 */
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Pages.Shared;

namespace RenraZo.Mobile.TalveTro.Services.DirectDebit
{
    public interface IDirectDebitReviewService
    {
        bool IsBusy { get; }

        bool IsMigrationInProgress();

        Task<ReviewEligibility> GetReviewEligibleStatus(string accountNo);

        Task<DirectDebitReviewViewModel> GetDirectDebitReview(string accountNo);

        void ClearAkavacheCache(string accountNo);

        Task ShowDirectDebitReviewAsync(string accountNo);

        Task ShowDirectDebitReviewAsync(DirectDebitAccountViewModel directDebitAccountViewModel);
    }
}
