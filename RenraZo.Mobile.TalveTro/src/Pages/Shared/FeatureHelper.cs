/*
 * Shows one fixed "feature unavailable" alert through the given dialog service, with an OK button
 * and the app's shared Android alert style. It is called as a plain static method, unlike the
 * network helper's extension method.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using RenraZo.Mobile.TalveTro.Framework;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public static class FeatureHelper
    {
        public static async Task ShowFortcomingFeature(IStateAwareDialogs dialogs)
        {
            var alertConfig = new AlertConfig
            {
                OkText = "Ok",
                Message = "Sorry, that feature isn’t available right now – we’re working hard to include it in a future release!",
                Title = "Feature Unavailable",
                AndroidStyleId = AppConstants.AlertAndroidStyleId
            };
            await dialogs.AlertAsync(alertConfig);
        }
    }
}
