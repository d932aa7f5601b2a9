/*
 * Contract that sets up a UserInfo from a sign-in, taking either a UserToken or a bare access
 * token string.
 */
using System.Threading.Tasks;
using RenraZo.Xamarin.Identity;

namespace RenraZo.Mobile.TalveTro.Services.User
{
    public interface IUserInfoService
    {
        Task<UserInfo> SetupUserInfo(UserToken token);

        Task<UserInfo> SetupUserInfo(string accessToken);
    }
}
