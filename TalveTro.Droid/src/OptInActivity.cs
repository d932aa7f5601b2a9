/*
 * Opt-in page activity, single task, registered for the app's login callback deep links, so a link
 * arriving while it runs reaches OnNewIntent.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using RenraZo.Mobile.TalveTro.Pages.Login;

namespace TalveTro.Droid
{
    [Activity(
        Label = "OptInActivity",
        Theme = "@style/AppTheme.FullScreenWithBackground",
        LaunchMode = Android.Content.PM.LaunchMode.SingleTask,
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Intent.ActionView }, AutoVerify = true,
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
        DataScheme = "co.uk.talvetro", DataHost = "callback", DataPathPrefix = "/login")]
    public class OptInActivity : OptInPrivacySettingsBaseActivity<OptInPage, OptInPageModel>
    {
        // async void since the override must return void; the base class's HandleIntent processes
        // the link after base handling.
        protected override async void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            await HandleIntent(intent);
        }
    }
}
