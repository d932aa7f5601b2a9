using System.Threading.Tasks;
using Android.App;
using Android.Content;
using RenraZo.Mobile.TalveTro.Services.RateTheApp;

namespace TalveTro.Droid.Services.RateTheApp
{
    /// <summary>
    /// Opens the app's page in the phone's app store, where it can be rated.
    /// </summary>
    public class RateTheAppService : IRateTheAppService
    {
        public Task RateTheApp()
        {
            var storePage = Android.Net.Uri.Parse("market://details?id=" + Application.Context.PackageName);
            Application.Context.StartActivity(new Intent(Intent.ActionView, storePage).AddFlags(ActivityFlags.NewTask));
            return Task.CompletedTask;
        }
    }
}
