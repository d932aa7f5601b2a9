/*
 * Keeps a per-request timeout in the request's Properties bag so that handlers derived from
 * BaseHttpHandler can read it.
 */
using System;
using System.Net.Http;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
    public static class HttpRequestExtensions
    {
        private static string TimeoutPropertyKey = "RequestTimeout";

        public static void SetTimeout(this HttpRequestMessage request, TimeSpan? timeout)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            request.Properties[TimeoutPropertyKey] = timeout;
        }

        public static TimeSpan? GetTimeout(this HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // A missing entry, or one that is null or not a TimeSpan, yields null, so
            // SetTimeout(null) makes the handler fall back to its default.
            if (request.Properties.TryGetValue(TimeoutPropertyKey, out var value) && value is TimeSpan)
            {
                return (TimeSpan)value;
            }

            return null;
        }
    }
}
