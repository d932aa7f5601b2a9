/*
 * Builds an HttpMessageHandler, for example as the pipeline beneath an HttpClient.
 */
using System.Net.Http;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
    public interface IMessageHandlerFactory
    {
        HttpMessageHandler Create();
    }
}
