/*
 * Thrown when a 401 reply cannot be cured by renewing the access token; it carries no message.
 */
using System;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
    public class UnauthorizedApiException : Exception
    {
        public UnauthorizedApiException()
        {
        }
    }
}
