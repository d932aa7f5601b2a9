/*
 * Contract that answers, as a string task, the review eligibility of the given accounts, with a
 * busy flag.
 */
using System.Threading.Tasks;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public interface IDirectDebitReviewEligibilityQuery
    {
        bool IsBusy { get; }
        Task<string> GetReviewEligible(string[] accountIds, string cacheKey);
    }
}
