/*
 * Shows the first-run-complete Forms page in a portrait activity on the full-screen background
 * theme; page model binding and dialogs come from the base class.
 */
using Android.App;
using RenraZo.Mobile.TalveTro.Pages.Login;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    [Activity(
        Label = "FirstRunCompleteActivity",
        Theme = "@style/AppTheme.FullScreenWithBackground",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class FirstRunCompleteActivity : XamarinFormsActivity<FirstRunCompletePage, FirstRunCompletePageModel>
    {
    }
}
