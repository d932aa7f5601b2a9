/*
 * Provides a view model with one command that records an analytics event and then opens a fixed
 * web page in the device's external browser. The command is scheduled on the provider's main
 * thread, and any exception it raises is passed to the error reporter.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
    public class AddAnotherAccountPageModel : ReactiveViewModel, IViewModel
    {
        private readonly IBrowser _browser;
        private readonly IAnalyticsTracker _analyticsTracker;

        public string Id => Framework.ViewModelLocator.AddAnotherAccountPageKey;

        public ReactiveCommand<Unit, Unit> GoToTalveTro { get; }

        public AddAnotherAccountPageModel(IBrowser browser, ISchedulerProvider schedulerProvider, IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker)
        {
            _browser = browser;
            _analyticsTracker = analyticsTracker;
            // A null canExecute leaves the command enabled whenever it is not already running.
            GoToTalveTro = ReactiveCommand.CreateFromTask(async _ => await OnGoToTalveTro(), null, schedulerProvider.MainThread);

            // Routing ThrownExceptions here keeps failures from reaching ReactiveUI's default
            // unhandled-exception handler.
            GoToTalveTro.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        private async Task OnGoToTalveTro()
        {
            // The event is tracked before the launch, so it is recorded even when opening the
            // browser fails.
            _analyticsTracker.TrackEvent("AttachAProduct_GoToTalveTro");
            const string talveTroProfileAddress = "https://account.example/your-products/add-product?utm_campaign%3Dsync_app%26utm_medium%3Dmobile_app%26utm_source%3Dmobile_app%26utm_content%3Dsync%26WT.mc_id%3Dmobile_app%7Capp%7Csync_app%7Csync";
            // External mode hands the page to the system browser rather than an in-app view.
            await _browser.OpenAsync(talveTroProfileAddress, BrowserLaunchMode.External).ConfigureAwait(false);
        }
    }
}
