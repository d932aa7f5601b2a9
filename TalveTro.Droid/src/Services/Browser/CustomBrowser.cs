using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace TalveTro.Droid.Services.Browser
{
    /// <summary>
    /// Opens a link in the phone's browser with a VIEW intent; both launch modes leave the app.
    /// </summary>
    public class CustomBrowser : IBrowser
    {
        public Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            return OpenAsync(new Uri(uri), launchMode);
        }

        public Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.AbsoluteUri))
                .AddCategory(Intent.CategoryBrowsable)
                .AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
            return Task.CompletedTask;
        }
    }
}
