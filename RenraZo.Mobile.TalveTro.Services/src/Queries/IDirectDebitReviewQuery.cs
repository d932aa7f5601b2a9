/*
 * Contract that fetches a ReviewAmountView for the given account ids and cache key as a task, with
 * a busy flag.
 */
using System.Threading.Tasks;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public interface IDirectDebitReviewQuery
    {
        bool IsBusy { get; }
        Task<ReviewAmountView> GetDirectDebitReview(string[] accountIds, string cacheKey);
    }
}
