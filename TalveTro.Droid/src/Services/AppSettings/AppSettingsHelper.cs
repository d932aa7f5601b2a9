/*
 * Opens the phone's settings page for this app, found by its package name, starting from the
 * application context.
 */
using Android.App;
using Android.Content;
using Android.Provider;
using RenraZo.Mobile.TalveTro.Services.AppSettings;

namespace TalveTro.Droid.Services.AppSettings
{
    public class AppSettingsHelper : IAppSettingsHelper
    {
        public void OpenAppSettings()
        {
            var context = Application.Context;
            var intent = new Intent(Settings.ActionApplicationDetailsSettings, Android.Net.Uri.FromParts("package", context.PackageName, null))
                .AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
        }
    }
}
