/*
 * Extension on IStateAwareDialogs that shows a fixed network-error alert asking for a mobile
 * signal or wifi, with the shared Android alert style. Awaiting it awaits the service's AlertAsync
 * task.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using RenraZo.Mobile.TalveTro.Framework;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public static class InternetConnectionHelper
    {
        public static async Task ShowInternetRequired(this IStateAwareDialogs dialogs)
        {
            var alertConfig = new AlertConfig
            {
                OkText = "Ok",
                Message = "Please make sure you have a strong mobile signal or that you're connected to a wifi network.",
                Title = "Network Error",
                AndroidStyleId = AppConstants.AlertAndroidStyleId
            };
            await dialogs.AlertAsync(alertConfig);
        }
    }
}
