// Stand-in for the maker's RenraZo.Xamarin.Identity token exceptions.
using System;

namespace RenraZo.Xamarin.Identity
{
    /// <summary>
    /// The identity server refused a code or refresh token: the user has to sign in again.
    /// </summary>
    public class AccessTokenException : Exception
    {
        public AccessTokenException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// No token is stored to renew from.
    /// </summary>
    public class MissingAccessTokenException : Exception
    {
        public MissingAccessTokenException() : base("No refresh token is stored.")
        {
        }
    }
}
