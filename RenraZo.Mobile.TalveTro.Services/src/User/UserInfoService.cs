/*
 * Fetches user info from the configured identity endpoint with an access token, deserializes it,
 * and saves its sub value under the key SubjectId in the secure store. The two SetupUserInfo
 * overloads differ only in where the token comes from. An error response is reported and turned
 * into a thrown exception, while a failure to store the subject is reported and ignored.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel.Client;
using Newtonsoft.Json;
using RenraZo.Xamarin.Identity;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.SecureStore;

namespace RenraZo.Mobile.TalveTro.Services.User
{
    public class UserInfoService : IUserInfoService
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IIdentityConfiguration _identityConfiguration;
        private readonly ISecureStore _secureStore;

        public UserInfoService(IErrorReporter errorReporter, IIdentityConfiguration identityConfiguration, ISecureStore secureStore)
        {
            _errorReporter = errorReporter;
            _identityConfiguration = identityConfiguration;
            _secureStore = secureStore;
        }

        public async Task<UserInfo> SetupUserInfo(UserToken token)
        {
            var request = new UserInfoRequest
            {
                Address = _identityConfiguration.UserInfoEndpoint,
                Token = token.AccessToken
            };
            return await GetAndStoreUserInfo(request);
        }

        public async Task<UserInfo> SetupUserInfo(string accessToken)
        {
            var request = new UserInfoRequest
            {
                Address = _identityConfiguration.UserInfoEndpoint,
                Token = accessToken
            };
            return await GetAndStoreUserInfo(request);
        }

        private async Task<UserInfo> GetAndStoreUserInfo(UserInfoRequest userInfoRequest)
        {
            var userInfoResponseNew = await new HttpClient().GetUserInfoAsync(userInfoRequest);
            if (userInfoResponseNew.IsError)
            {
                _errorReporter.TrackError(userInfoResponseNew.Exception);

                // The endpoint's error text becomes the message of the new exception, so the
                // caller sees why the lookup failed.
                throw new Exception(userInfoResponseNew.Error);
            }

            // The raw JSON payload is turned back into text and mapped onto UserInfo, so the
            // claims this type defines are read by their JSON names.
            var userInfo = JsonConvert.DeserializeObject<UserInfo>(userInfoResponseNew.Json.ToString());
            try
            {
                await _secureStore.Set("SubjectId", userInfo.Sub);
            }
            catch (Exception e)
            {
                // Swallowing this error means the caller still receives the user info even when
                // SubjectId was not saved.
                _errorReporter.TrackError(e);
                // ignore, we already retrieved info from API
            }
            return userInfo;
        }
    }
}
