using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using CommonServiceLocator;
using RenraZo.Mobile.TalveTro.Pages.Login;
using RenraZo.Mobile.TalveTro.Services.FirstRun;
using RenraZo.Xamarin.Identity;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using TalveTro.Droid.NativeForms;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace TalveTro.Droid
{
    /// <summary>
    /// The screens that start the first sign-in: the page model's login opens the web sign-in in
    /// the browser, and the browser's callback link (co.uk.talvetro://callback/login) comes back
    /// to HandleIntent, which completes it and goes on to choosing a PIN.
    /// </summary>
    public class OptInPrivacySettingsBaseActivity<TPage, TPageModel> : XamarinFormsActivity<TPage, TPageModel>
        where TPage : ContentPage, new()
        where TPageModel : OptInPrivacySettingsBasePageModel
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel.OnDisplayWebLogin = DisplayWebLogin;

            // Started afresh by the callback link, the link is in the starting intent.
            if (Intent?.Data != null)
            {
                _ = HandleIntent(Intent);
            }
        }

        protected async Task HandleIntent(Intent intent)
        {
            var callback = intent?.Data?.ToString();
            if (callback == null)
            {
                return;
            }

            try
            {
                await ServiceLocator.Current.GetInstance<IFirstRunService>().HandleRedirectUrl(callback);
                await ServiceLocator.Current.GetInstance<IView>().PushPage(ServiceLocator.Current.GetInstance<EnterPinPageModel>());
            }
            catch (Exception e)
            {
                ServiceLocator.Current.GetInstance<IErrorReporter>().TrackError(e);
                ShowAlert("Please try to sign in again.", "We couldn't sign you in");
            }
        }

        private Task DisplayWebLogin()
        {
            var identityService = ServiceLocator.Current.GetInstance<IIdentityService>();
            var identityConfiguration = ServiceLocator.Current.GetInstance<IIdentityConfiguration>();
            var signInUrl = identityService.CreateAuthorizeUrl(identityConfiguration.LoginRedirectUri);
            return ServiceLocator.Current.GetInstance<IBrowser>().OpenAsync(signInUrl, BrowserLaunchMode.SystemPreferred);
        }
    }
}
