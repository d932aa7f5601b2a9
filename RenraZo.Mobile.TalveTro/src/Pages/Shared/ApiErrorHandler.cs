/*
 * Turns API exceptions into navigation. Authentication failures start a mobile logon check on the
 * main thread, which may push a reauthentication page. An UnsupportedApiException pushes an
 * UnsupportedApiPageModel page. Pages come from the service locator and are pushed through the
 * injected IView. The RequiresReauthentication flag in app configuration is shared state that
 * keeps the reauthentication page from being pushed twice.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Pages.Api;
using RenraZo.Mobile.TalveTro.Pages.Login;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.Http;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Xamarin.Identity;
using RenraZo.Xamarin.Infrastructure.Reactive;
using ReactiveUI;
using Scheduler = System.Reactive.Concurrency.Scheduler;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public class ApiErrorHandler : IApiErrorHandler, IInterrupted
    {
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IView _navigationService;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IServiceStatusController _serviceStatusController;
        private readonly CommonServiceLocator.IServiceLocator _serviceLocator;

        public ApiErrorHandler(ISchedulerProvider schedulerProvider, IView navigationService,
            IAppConfiguration appConfiguration, IServiceStatusController serviceStatusController,
            CommonServiceLocator.IServiceLocator serviceLocator = null)
        {
            _schedulerProvider = schedulerProvider;
            _navigationService = navigationService;
            _appConfiguration = appConfiguration;
            _serviceStatusController = serviceStatusController;
            // With no locator passed, the global CommonServiceLocator instance is used, so it must
            // be set before construction.
            _serviceLocator = serviceLocator ?? CommonServiceLocator.ServiceLocator.Current;
        }

        /// <summary>
        /// Returns true only for the recognised exception types. The navigation work is scheduled
        /// and not awaited, so true means it was queued, not finished. Any other exception returns
        /// false and is left to the caller.
        /// </summary>
        public bool HandleException(Exception exception)
        {
            bool wasHandled = false;

            if (exception is AccessTokenException || exception is MissingAccessTokenException ||
                exception is UnauthorizedApiException)
            {
                wasHandled = true;

                _schedulerProvider.MainThread.ScheduleAsync(async (ctrl, ct) =>
                {
                    // Passes ShowReauthentication as a callback and this handler as the
                    // IInterrupted argument; the controller decides when either is used.
                    await _serviceStatusController.PerformMobileLogonCheck(ShowReauthentication, this);
                    return Disposable.Empty;
                });
            }
            else if (exception is UnsupportedApiException)
            {
                wasHandled = true;

                _schedulerProvider.MainThread.ScheduleAsync(async (ctrl, ct) =>
                {
                    // Resolved at handling time rather than injected, so each error uses whatever
                    // instance the locator returns.
                    var handler = _serviceLocator.GetInstance<UnsupportedApiPageModel>();

                    await _navigationService.PushPage(handler);
                    
                    return Disposable.Empty;
                });
            }

            return wasHandled;
        }

        private async Task ShowReauthentication()
        {
            // This is just a quick catch just in case we have something that spams us with 401 Unauthorised
            // so we don't blow up the stack
            if (_appConfiguration.RequiresReauthentication)
                return;

            // Set this flag to true so that we no longer attempt to log in after we have initiated the attempt
            _appConfiguration.RequiresReauthentication = true;

            var viewModel = _serviceLocator.GetInstance<ReauthenticatePageModel>();
            await _navigationService.PushPage(viewModel);
        }

        /// <summary>
        /// The guarded reauthentication runs first, so when the flag is already set only the outage
        /// is hidden.
        /// </summary>
        public async Task<Unit> OnServiceAvailable()
        {
            await ShowReauthentication();
            await _serviceStatusController.HideServiceOutage();

            return Unit.Default;
        }
    }
}
