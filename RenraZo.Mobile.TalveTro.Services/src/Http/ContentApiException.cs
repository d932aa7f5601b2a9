/*
 * Exception that carries an error message and, when built with the status-code constructor, the
 * HTTP status code that went with the failure.
 */
using System;
using System.Net;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
    public class ContentApiException : Exception
    {
        /// <summary>
        /// Stays at 0, which matches no named status, when either constructor without a status code
        /// is used.
        /// </summary>
        public HttpStatusCode HttpStatusCode { get; }

        public ContentApiException(HttpStatusCode httpStatusCode, string errorMessage)
            : this(errorMessage)
        {
            HttpStatusCode = httpStatusCode;
        }

        public ContentApiException(string errorMessage)
            : base(errorMessage)
        {
        }

        public ContentApiException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
