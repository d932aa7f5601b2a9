using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Xamarin.Identity;

namespace RenraZo.Mobile.TalveTro.Services.Identity
{
    /// <summary>
    /// Sign-in settings are read from configuration on every access; only the scope is fixed in
    /// code.
    /// </summary>
    public class IdentityConfiguration : IIdentityConfiguration
    {
        public string ClientId => ConfigCollection.GetConfigValue("ClientId");
        public string ClientSecret => ConfigCollection.GetConfigValue("ClientSecret");
        //Scopes needed for the customer info service + openid connect
        //In future we may only asked for requested standard openid scopes like personal.information, but we are running the realm v1 clients atm and it appears to not honour these
        //therefore we reqest those specifically
        //https://github.com/IdentityModel/IdentityModel/issues/695
        //https://github.com/IdentityModel/IdentityModel.OidcClient/issues/318
        public string Scope => "openid profile email phone offline_access customer.account customer-info-api";
        /// <summary>
        /// Each value is looked up by key name; renaming a configuration key breaks the matching
        /// property.
        /// </summary>
        public string AuthorizeUrl => ConfigCollection.GetConfigValue("AuthorizeUrl");
        public string LoginRedirectUri => ConfigCollection.GetConfigValue("LoginRedirectUri");
        public string ReauthenticateRedirectUri => ConfigCollection.GetConfigValue("ReauthenticateRedirectUri");
        public string AccessTokenUrl => ConfigCollection.GetConfigValue("AccessTokenUrl");
        public string LogoutEndpoint => ConfigCollection.GetConfigValue("LogoutEndpoint");
        //seperate callback so garrilix.talvetro://callback not matched which is intercepted as a login redirect
        public string LogoutRedirectUri => ConfigCollection.GetConfigValue("LogoutCallback");
        public string UserInfoEndpoint => ConfigCollection.GetConfigValue("UserInfoEndpoint");
        public string EndSessionEndpoint => ConfigCollection.GetConfigValue("EndSessionEndpoint");
    }
}
