/*
 * Chooses and shows the first page at launch. StartApp stores the activity and runs OnStartup on
 * the thread-pool scheduler, reporting a faulted startup task to IErrorReporter. OnStartup starts
 * analytics if the user opted in, then picks the page. It shows the welcome page when first run is
 * incomplete or no IdToken is stored, the reauthentication page when the configuration demands it,
 * and otherwise the authentication page. It resolves everything through ServiceLocator, so
 * AndroidBootstrapper.Bootstrap must have run first.
 */
using Android.App;
using CommonServiceLocator;
using RenraZo.Mobile.TalveTro.Extensions;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Login;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using RenraZo.Xamarin.Infrastructure.SecureStore;
using System;
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Pages.Shared;

namespace TalveTro.Droid.Bootstrap
{
    public class BootLoader
    {
        /// <summary>
        /// Static and written before the startup work is queued, so OnStartup on the thread pool
        /// reads the activity last passed to StartApp.
        /// </summary>
        private static Activity _activity;
        public static void StartApp(Activity activity)
        {
            _activity = activity;
            ISchedulerProvider schedularProvider = ServiceLocator.Current.GetInstance<ISchedulerProvider>();
            // The startup task is observed here so that a failure inside OnStartup is reported.
            System.Reactive.Linq.Observable.Start(async () => await OnStartup(), schedularProvider.ThreadPool)
                .Subscribe(startup => startup.ContinueWith(
                    t => ServiceLocator.Current.GetInstance<IErrorReporter>().TrackError(t.Exception),
                    TaskContinuationOptions.OnlyOnFaulted));
        }

        private static async Task OnStartup()
        {
            AppConstants.AlertAndroidStyleId = 2131820546;

            IView view = ServiceLocator.Current.GetInstance<IView>();
            ISecureStore secureStore = ServiceLocator.Current.GetInstance<ISecureStore>();
            IAppConfiguration appConfiguration = ServiceLocator.Current.GetInstance<IAppConfiguration>();
            IAnalyticsTracker analyticsTracker = ServiceLocator.Current.GetInstance<IAnalyticsTracker>();

            // Started before any TrackEvent call below.
            if (appConfiguration.UserOptedInToAnalytics == true)
            {
                await analyticsTracker.Start();
            }

            bool firstRun = appConfiguration.UserHasCompletedFirstRun;
            string idToken = await secureStore.Get("IdToken");

            // For example, a user who finished first run but has no stored IdToken still lands
            // here, and the secure store is wiped before the welcome page is shown.
            if (!firstRun || idToken == null)
            {
                analyticsTracker.TrackEvent("TalveTroApp_FirstOpen");
                secureStore.Clear();
                WelcomePageModel welcomePageModel = ServiceLocator.Current.GetInstance<WelcomePageModel>();
                await view.SetStartPage(welcomePageModel, _activity);
            }
            else
            {
                if (appConfiguration.RequiresReauthentication)
                {
                    analyticsTracker.TrackEvent("TalveTroApp_Open");
                    ReauthenticatePageModel reauthenticatePageModel = ServiceLocator.Current.GetInstance<ReauthenticatePageModel>();
                    // The task is handed to SubscribeSafeErrorReporting rather than awaited, so
                    // OnStartup finishes without waiting for the page to appear.
                    view.SetStartPage(reauthenticatePageModel, _activity)
                        .SubscribeSafeErrorReporting();
                }
                else
                {
                    // Sometimes you might opt out of Analytics on the Settings page if you logged in/out
                    if (appConfiguration.UserOptedInToAnalytics == false)
                    {
                        IAnalyticsTracker analytics = ServiceLocator.Current.GetInstance<IAnalyticsTracker>();
                        analytics.SendSubjectId();
                    }
                    analyticsTracker.TrackEvent("TalveTroApp_Open");
                    AuthenticationPageModel authenticationPageModel = ServiceLocator.Current.GetInstance<AuthenticationPageModel>();
                    view.SetStartPage(authenticationPageModel, _activity)
                        .SubscribeSafeErrorReporting();
                }
            }
        }
    }
}
