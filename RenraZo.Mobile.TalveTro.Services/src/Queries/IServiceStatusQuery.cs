/*
 * Contract that returns one service's StatusAlert wrapped in an HttpResponse; unlike the other
 * queries it has no busy flag.
 */
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Services.Http;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public interface IServiceStatusQuery
    {
        Task<HttpResponse<StatusAlert>> GetServiceStatus(ServiceName serviceName);
    }
}
