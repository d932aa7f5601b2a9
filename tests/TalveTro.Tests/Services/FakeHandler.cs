using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Services.Http;

namespace TalveTro.Tests.Services
{
    /// <summary>
    /// The innermost handler of a factory: answers each request with the given function and keeps
    /// the requests it saw.
    /// </summary>
    public class FakeHandler : HttpMessageHandler, IMessageHandlerFactory
    {
        private readonly Func<HttpRequestMessage, HttpResponseMessage> _answer;

        public FakeHandler(Func<HttpRequestMessage, HttpResponseMessage> answer) => _answer = answer;

        public List<HttpRequestMessage> Requests { get; } = new List<HttpRequestMessage>();

        public HttpMessageHandler Create() => this;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request);
            return Task.FromResult(_answer(request));
        }
    }
}
