/*
 * Decides whether the dashboard shows a "what's new" promotion, and handles the user tapping it.
 * The promotion is visible when the version stored in app configuration differs from the version
 * the app is running. Tapping it records an analytics event and saves the running version, which
 * keeps the promotion hidden until the version changes again. It then opens the promotion
 * notification popup.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public class PromotionViewModel : ReactiveObject
    {
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IVersionTracking _versionTracking;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IAccountsService _accountsService;

        [Reactive] public string PromotionMessage { get; set; }

        [Reactive] public string PromotionActionMessage { get; set; }

        [Reactive] public bool ShouldShowPromotion { get; set; }

        public ReactiveCommand<string, Unit> ViewPromotion { get; }

        public PromotionViewModel(

            IStateAwarePopups stateAwarePopups,
            IAppConfiguration appConfiguration,
            IVersionTracking versionTracking,
            IAnalyticsTracker analyticsTracker,
            IErrorReporter errorReporter,
            ISchedulerProvider schedulerProvider,
            IAccountsService accountsService
        )
        {
            _stateAwarePopups = stateAwarePopups;
            _appConfiguration = appConfiguration;
            _versionTracking = versionTracking;
            _analyticsTracker = analyticsTracker;
            _accountsService = accountsService;

            // The command takes an analytics prefix from the view, and its results are delivered
            // on the main thread.
            ViewPromotion = ReactiveCommand.CreateFromTask<string>(ViewPromotionAsync, outputScheduler: schedulerProvider.MainThread);
            ViewPromotion.ThrownExceptions.Subscribe(errorReporter.TrackError);

            PromotionMessage = "Using the app just got easier";
            PromotionActionMessage = "What’s new?";

            // This check runs only once, at construction. Call SetShouldShowPromotion again if
            // either version may have changed since then.
            SetShouldShowPromotion();
        }

        public void SetShouldShowPromotion()
        {
            // Example: stored "1.2" and running "1.3" shows the promotion. Once ViewPromotion
            // copies "1.3" into configuration, the next call hides it.
            if (_appConfiguration.CurrentVersion != _versionTracking.CurrentVersion)
            {
                ShouldShowPromotion = true;
                return;
            }

            ShouldShowPromotion = false;
        }

        private async Task ViewPromotionAsync(string tracking)
        {
            // The event name is the argument plus a suffix. For example, "Dashboard" gives
            // "Dashboard_ViewPromotionClicked", and a null argument gives "_ViewPromotionClicked".
            _analyticsTracker.TrackEvent(tracking + "_ViewPromotionClicked");
            // The version is saved and the flag cleared before the popup is awaited, so the
            // promotion stays dismissed even if pushing the popup fails.
            _appConfiguration.CurrentVersion = _versionTracking.CurrentVersion;
            ShouldShowPromotion = false;
            await _stateAwarePopups.PushAsync("PromotionNotificationPopup", true);
        }
    }
}
