/*
 * Marker contract that keeps the service-status HTTP client factory apart from other factories.
 */
namespace RenraZo.Mobile.TalveTro.Services.Http
{
    public interface IServiceStatusHttpClientFactory : IHttpClientFactory
    {
    }
}
