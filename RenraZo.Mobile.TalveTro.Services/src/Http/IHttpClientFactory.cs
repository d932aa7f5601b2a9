using System.Net.Http;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
    /// <summary>
    /// Same members as IGarrilixHttpClientFactory; the commands here depend on that one.
    /// </summary>
    public interface IHttpClientFactory
    {
        HttpClient CreateClient();

        void Reset();
    }
}
