/*
 * Marker contract that keeps the content service's HTTP client factory apart from other factories.
 */
namespace RenraZo.Mobile.TalveTro.Services.Http
{
    public interface IContentServiceHttpFactory : IHttpClientFactory
    {
    }
}
