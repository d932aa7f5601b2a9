/*
 * API client for the service status endpoint; it keeps the strict base JSON settings and adds no
 * behaviour of its own.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
    public class ServiceStatusApiClient : BaseApiClient, IServiceStatusApiClient
    {
        public ServiceStatusApiClient(IServiceStatusHttpClientFactory httpClientFactory) : base(httpClientFactory)
        {
        }
    }
}
