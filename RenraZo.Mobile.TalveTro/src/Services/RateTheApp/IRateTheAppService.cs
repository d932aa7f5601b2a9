/*
 * Declares one awaitable operation, RateTheApp, with no inputs or result.
 */
using System.Threading.Tasks;

namespace RenraZo.Mobile.TalveTro.Services.RateTheApp
{
    public interface IRateTheAppService
    {
        Task RateTheApp();
    }
}
