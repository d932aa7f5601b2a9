/*
 * Base delegating handler that gives each request a timeout, taken from the request's own setting
 * or from DefaultTimeout of five seconds.
 */
using System;
using System.Net.Http;
using System.Threading;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.Exceptions;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
    public abstract class BaseHttpHandler : DelegatingHandler
    {
        protected BaseHttpHandler(HttpMessageHandler innerHandler) : base(innerHandler) { }

        public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Returns null for an infinite timeout so callers fall back to the original token;
        /// otherwise the source is linked to the caller's token, cancels after the timeout, and
        /// must be disposed by the caller.
        /// </summary>
        protected CancellationTokenSource GetCancellationTokenSource(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var timeout = request.GetTimeout() ?? DefaultTimeout;

            if (timeout == Timeout.InfiniteTimeSpan)
            {
                return null;
            }

            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(timeout);
            return cts;
        }
    }
}
