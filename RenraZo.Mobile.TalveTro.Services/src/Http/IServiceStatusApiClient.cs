/*
 * Same shape as IContentServiceApiClient: it fetches a URL and returns a typed HttpResponse.
 */
namespace RenraZo.Mobile.TalveTro.Services.Http
{
    using System.Threading.Tasks;

    public interface IServiceStatusApiClient
    {
        Task<HttpResponse<TResult>> GetUrl<TResult>(string apiUrl);
    }
}
