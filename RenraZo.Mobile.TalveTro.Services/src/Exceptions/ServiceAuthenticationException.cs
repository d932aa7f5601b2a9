/*
 * Exception that can carry a response body in Content; the parameterless constructor leaves
 * Content null.
 */
using System;

namespace RenraZo.Mobile.TalveTro.Services.Exceptions
{
    public class ServiceAuthenticationException : Exception
    {
        public string Content { get; }

        public ServiceAuthenticationException()
        {
        }

        public ServiceAuthenticationException(string content)
        {
            Content = content;
        }
    }
}
