/*
 * Thrown by the API handlers when a 400 reply reports an unsupported version; it carries no
 * message.
 */
using System;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
    public class UnsupportedApiException : Exception
    {
        public UnsupportedApiException() { }
    }
}
