/*
 * Shows the logout Forms page in a portrait activity on the full-screen background theme; the base
 * class binds the pushed page model.
 */
using Android.App;
using RenraZo.Mobile.TalveTro.Pages.Login;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    [Activity(
        Label = "LogoutActivity",
        Theme = "@style/AppTheme.FullScreenWithBackground",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LogoutActivity : XamarinFormsActivity<LogoutPage, LogoutPageModel>
    {
    }
}
