/*
 * Hosts the usage chart page in a portrait activity and lets its page model close the activity.
 */
using Android.App;
using Android.OS;
using RenraZo.Mobile.TalveTro.Pages.Usage;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    [Activity(
        Label = "UsageChartActivity",
        Theme = "@style/AppTheme.Standard",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class UsageChartActivity : XamarinFormsActivity<UsageChartPage, UsageChartPageModel>
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // This is set after base.OnCreate, which makes ViewModel available. The page model's
            // close action then finishes this activity.
            ViewModel.OnCloseAction = Finish;
        }
    }
}
