/*
 * OnServiceAvailable returns Task of Unit, the Reactive type for "completed, no value".
 */
using System.Reactive;
using System.Threading.Tasks;

namespace RenraZo.Mobile.TalveTro.Services.ServiceStatus
{
    public interface IInterrupted
    {
        Task<Unit> OnServiceAvailable();
    }
}
