/*
 * Registers the privacy settings screen as a portrait, full-screen Android activity. The opt-in
 * privacy base activity supplies its page and page model.
 */
using Android.App;
using RenraZo.Mobile.TalveTro.Pages.Login;

namespace TalveTro.Droid
{
    [Activity(
        Label = "PrivacySettingsActivity",
        Theme = "@style/AppTheme.FullScreenWithBackground",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class PrivacySettingsActivity : OptInPrivacySettingsBaseActivity<PrivacySettingsPage, PrivacySettingsPageModel>
    {
    }
}
