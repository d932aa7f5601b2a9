/*
 * Drives a migration-in-progress page whose two calls to action are handled here. The primary
 * action logs an analytics event, records in app configuration and on the shared dashboard model
 * that the migration notice was closed, then pushes the main page. The link action logs its own
 * event and opens a link taken from the page model.
 */
using CommonServiceLocator;
using RenraZo.Mobile.TalveTro.Pages.Dashboard;
using RenraZo.Mobile.TalveTro.Pages.Main;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Migration
{
	public class InProgressPageFourViewModel : MigrationInProgressViewModel
	{
		private readonly IAppConfiguration _appConfiguration;
		private readonly IServiceLocator _serviceLocator;

		public InProgressPageFourViewModel(
			IMigrationInProgressPagePresenter migrationInProgressPagePresenter,
			IErrorReporter errorReporter,
			IAnalyticsTracker analyticsTracker,
			ISchedulerProvider schedulerProvider,
			IView navigationService,
			IBrowser browser,
			IAppConfiguration appConfiguration,
			IServiceLocator serviceLocator = null) : 
			base(migrationInProgressPagePresenter, errorReporter, analyticsTracker, schedulerProvider, navigationService, browser)
		{
			_appConfiguration = appConfiguration;
			// An injected locator is used when given; otherwise the global current locator is
			// used.
			_serviceLocator = serviceLocator ?? ServiceLocator.Current;
		}

		protected override async Task OnPrimaryCta()
		{
			AnalyticsTracker.TrackEvent("MigrationInProgressPageFour_PrimaryCta_Pressed");

			// Both flags are set before navigation is awaited.
			_appConfiguration.UserHasSeenMigrationInProgress = true;
			_serviceLocator.GetInstance<DashboardPageModel>().MigrationInProgressClosed = true;

			var mainPageModel = _serviceLocator.GetInstance<MainPageModel>();
			await NavigationService.PushPage(mainPageModel, null, true, true);
		}

		protected override async Task OnLinkCta()
		{
			AnalyticsTracker.TrackEvent("MigrationInProgressPageFour_LinkCta_Pressed");

			// External mode opens the link outside the app.
			await Browser.OpenAsync(Model.Cta.LinkCtaDestination, BrowserLaunchMode.External);
		}
	}
}
