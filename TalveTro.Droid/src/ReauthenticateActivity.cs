using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Pages.Login;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    /// <summary>
    /// The web sign-in comes back here through its callback link
    /// (co.uk.talvetro://callback/reauthenticate), which the page model completes.
    /// </summary>
    [Activity(
        Label = "ReauthenticateActivity",
        Theme = "@style/AppTheme.FullScreenWithBackground",
        LaunchMode = Android.Content.PM.LaunchMode.SingleTask,
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Intent.ActionView }, AutoVerify = true,
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
        DataScheme = "co.uk.talvetro", DataHost = "callback", DataPathPrefix = "/reauthenticate")]
    public class ReauthenticateActivity : XamarinFormsActivity<ReauthenticatePage, ReauthenticatePageModel>
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HandleIntent(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            HandleIntent(intent);
        }

        public override void OnBackPressed()
        {
            // Back never leaves this screen, as on MigrationInProgressActivity: the only way on is
            // to sign in again, so the task goes to the background.
            MoveTaskToBack(true);
        }

        private void HandleIntent(Intent intent)
        {
            var callback = intent?.Data?.ToString();
            if (callback != null)
            {
                Observable.Return(callback).InvokeCommand(ViewModel.CompleteLogin);
            }
        }
    }
}
