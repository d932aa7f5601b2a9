/*
 * View model for a page that shows unsupported-API content taken from the app content cache and
 * opens its call-to-action destinations in the external browser. Model is read from the cache when
 * the page appears and again on each content notification. Both commands first track an analytics
 * event and then open a destination from Model.Cta. Failures reach the error reporter through each
 * command's ThrownExceptions.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.Caches;

namespace RenraZo.Mobile.TalveTro.Pages.Api
{
    public class UnsupportedApiPageModel : ReactiveViewModel, INavigationAware, IViewModel
    {

        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IAppContentCache _appContentCache;
        private readonly global::Xamarin.Essentials.Interfaces.IBrowser _browser;

        public string Id => "UnsupportedApiPage";

        /// <summary>
        /// The [Reactive] attribute raises property-change notifications on set, so bindings update
        /// when either the cache subscription or OnViewAppearing assigns Model.
        /// </summary>
        [Reactive]
        public UnsupportedApiModel Model { get; set; }


        public ReactiveCommand<Unit, Unit> PrimaryCtaCommand { get; protected set; }
        public ReactiveCommand<Unit, Unit> LinkCtaCommand { get; protected set; }

        public UnsupportedApiPageModel(IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker, ISchedulerProvider schedulerProvider,
            IAppContentCache appContentCache, global::Xamarin.Essentials.Interfaces.IBrowser browser)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _appContentCache = appContentCache;
            _browser = browser;

            // Command results are delivered on the main-thread scheduler. Subscribing to
            // ThrownExceptions sends a failed browser launch to the error reporter instead of
            // leaving it unobserved.
            PrimaryCtaCommand = ReactiveCommand.CreateFromTask(OnPrimaryCta, outputScheduler: schedulerProvider.MainThread);
            PrimaryCtaCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);
            LinkCtaCommand = ReactiveCommand.CreateFromTask(OnLinkCta, outputScheduler: schedulerProvider.MainThread);
            LinkCtaCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);

            // Content that comes after the page has appeared fills it then.
            appContentCache.AppContentNotifications.Subscribe(_ => Model = _appContentCache.Content?.UnsupportedApi);
        }

        #region INavigationAware implementation

        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("UnsupportedApi_ViewPage");
            // The null-conditional access leaves Model null when no content has loaded yet.
            Model = _appContentCache?.Content?.UnsupportedApi;
            return Task.CompletedTask;
        }

        public Task OnViewDisappearing()
        {
            return Task.CompletedTask;
        }
        #endregion
        private async Task OnPrimaryCta()
        {
            _analyticsTracker.TrackEvent("UnsupportedApi_PrimaryCta_Pressed");
            // Model and Cta are dereferenced directly, so content must already be set when the
            // button is pressed.
            await _browser.OpenAsync(Model.Cta.PrimaryCtaDestination, BrowserLaunchMode.External);
        }

        private async Task OnLinkCta()
        {
            _analyticsTracker.TrackEvent("UnsupportedApi_LinkCta_Pressed");
            // Same as the primary command, but it opens the link destination and tracks its own
            // event name.
            await _browser.OpenAsync(Model.Cta.LinkCtaDestination, BrowserLaunchMode.External);
        }

    }
}
