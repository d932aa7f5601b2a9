/*
 * Asks the service status API for the alert of one named service and turns any exception into an
 * errored response instead of throwing, so callers check IsErrored and ErrorMessage.
 */
using System;
using System.Net;
using System.Reactive.Linq;
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Services.Http;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public class ServiceStatusQuery : IServiceStatusQuery
    {
        private readonly IServiceStatusApiClient _apiClient;

        public ServiceStatusQuery(IServiceStatusApiClient serviceStatusApiClient)
        {
            _apiClient = serviceStatusApiClient;
        }

        public async Task<HttpResponse<StatusAlert>> GetServiceStatus(ServiceName serviceName)
        {
            // This object is returned only when the call throws. A timeout changes its status to
            // RequestTimeout, while any other failure keeps the status at Continue.
            HttpResponse<StatusAlert> serviceStatusResponse = new HttpResponse<StatusAlert>
            {
                HttpStatusCode= HttpStatusCode.Continue
            };

            try
            {
                // On success, the client's own response object replaces the default one entirely.
                serviceStatusResponse = await _apiClient.GetUrl<StatusAlert>
                    ($"servicestatus/alerts/{serviceName}");
            }
            catch (Exception ex)
            {
                serviceStatusResponse.IsErrored = true;
                
                if (ex is TimeoutException)
                {
                    serviceStatusResponse.HttpStatusCode = HttpStatusCode.RequestTimeout;
                    serviceStatusResponse.ErrorMessage = "GetServiceStatus timed out";
                }
                else
                    serviceStatusResponse.ErrorMessage = ex.Message;
            }

            return serviceStatusResponse;
        }
    }
}
