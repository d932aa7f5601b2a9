/*
 * Shows the migration-in-progress Forms page with its model in a portrait modal activity. If
 * recreated from saved state it starts the splash screen and finishes, and back moves the whole
 * task to the background instead of closing.
 */
using Android.App;
using Android.OS;
using TalveTro.Droid.NativeForms;
using RenraZo.Mobile.TalveTro.Pages.Migration;

namespace TalveTro.Droid
{
    [Activity(
        Label = "MigrationInProgressActivity",
        Theme = "@style/AppTheme.Modal",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MigrationInProgressActivity : XamarinFormsActivity<MigrationInProgressPage, MigrationInProgressPageModel>
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            WindowLayout.SetWindowFlags(Window);

            if (savedInstanceState is object)
            {
                StartActivity(typeof(SplashScreenActivity));
                Finish();
            }
        }

        public override void OnBackPressed()
        {
            MoveTaskToBack(true);
        }
    }
}
