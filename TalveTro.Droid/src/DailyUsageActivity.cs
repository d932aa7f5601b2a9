/*
 * Shows the daily usage Forms page in a portrait, standard-themed activity; the base class binds
 * the page model and presents its alerts.
 */
using Android.App;
using RenraZo.Mobile.TalveTro.Pages.Usage;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    [Activity(
        Label = "DailyUsageActivity",
        Theme = "@style/AppTheme.Standard",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class DailyUsageActivity : XamarinFormsActivity<DailyUsagePage, DailyUsagePageModel>
    {
    }
}
