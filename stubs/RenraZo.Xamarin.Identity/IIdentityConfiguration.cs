// Stand-in for the maker's RenraZo.Xamarin.Identity sign-in settings interface.
namespace RenraZo.Xamarin.Identity
{
    public interface IIdentityConfiguration
    {
        string ClientId { get; }
        string ClientSecret { get; }
        string Scope { get; }
        string AuthorizeUrl { get; }
        string LoginRedirectUri { get; }
        string ReauthenticateRedirectUri { get; }
        string AccessTokenUrl { get; }
        string LogoutEndpoint { get; }
        string LogoutRedirectUri { get; }
        string UserInfoEndpoint { get; }
        string EndSessionEndpoint { get; }
    }
}
