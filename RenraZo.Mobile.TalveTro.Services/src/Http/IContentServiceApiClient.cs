/*
 * Requests an API URL and returns the typed result wrapped in an HttpResponse.
 */
namespace RenraZo.Mobile.TalveTro.Services.Http
{
    using System.Threading.Tasks;

    public interface IContentServiceApiClient
    {
        Task<HttpResponse<TResult>> GetUrl<TResult>(string apiUrl);
    }
}
