/*
 * Supplies a plain HttpClientHandler as the app's HTTP message handler, with nothing added to it.
 */
using System.Net.Http;
using RenraZo.Mobile.TalveTro.Services.Http;

namespace TalveTro.Droid.Services.Http
{
    public class MessageHandlerFactory : IMessageHandlerFactory
    {
        public HttpMessageHandler Create()
        {
            return new HttpClientHandler();
        }
    }
}
