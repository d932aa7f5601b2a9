// Stand-in for the maker's RenraZo.Xamarin.Infrastructure.Http identity client factory interface.
using System.Net.Http;

namespace RenraZo.Xamarin.Infrastructure.Http
{
    /// <summary>
    /// The client that identity token requests are sent with; the factory adds the client
    /// authentication.
    /// </summary>
    public interface IIdentityHttpClientFactory
    {
        HttpClient CreateClient();
    }
}
