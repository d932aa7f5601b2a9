/*
 * Sends the user to a fixed store listing with a VIEW intent, and returns a completed task without
 * waiting for the store.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using RenraZo.Mobile.TalveTro.Services.AppStore;

namespace TalveTro.Droid.Services.AppStore
{
    /// <summary>
    /// Opens the new supplier's app in the phone's app store.
    /// </summary>
    public class AppStore : IAppStore
    {
        private const string NewSupplierAppPage = "market://details?id=com.example.newsupplier";

        public Task GoToOvoAppStore()
        {
            // NewTask is required when starting from the application context. If no app handles
            // market links, StartActivity throws ActivityNotFoundException.
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(NewSupplierAppPage)).AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
            return Task.CompletedTask;
        }
    }
}
