/*
 * Registers the unsupported API screen as a portrait activity with the modal theme. The activity
 * hosts that screen's page and page model.
 */
using Android.App;
using RenraZo.Mobile.TalveTro.Pages.Api;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    [Activity(
        Label = "UnsupportedApiActivity",
        Theme = "@style/AppTheme.Modal",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class UnsupportedApiActivity : XamarinFormsActivity<UnsupportedApiPage, UnsupportedApiPageModel>
    {
    }
}
