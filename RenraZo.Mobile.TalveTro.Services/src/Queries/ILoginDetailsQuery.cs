/*
 * Contract that returns the LoginDetails for a cache key as a task, with a busy flag.
 */
using System.Threading.Tasks;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public interface ILoginDetailsQuery
    {
        bool IsBusy { get; }
        Task<LoginDetails> GetLoginDetails(string cacheKey);
    }
}
