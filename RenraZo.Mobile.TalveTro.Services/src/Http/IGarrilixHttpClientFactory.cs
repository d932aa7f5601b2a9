/*
 * Hands out HttpClient instances. The commands here create one for each request.
 */
namespace RenraZo.Mobile.TalveTro.Services.Http
{
    using System.Net.Http;

    public interface IGarrilixHttpClientFactory
    {
        HttpClient CreateClient();
        void Reset();
    }
}
