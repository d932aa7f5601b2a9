/*
 * View model for the welcome screen. It exposes a busy flag that is true until the forms
 * initializer reports it is initialized, and a Login command that pushes the opt-in page. Command
 * results are delivered on the main thread, and any exception the command raises is passed to the
 * error reporter.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Login;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Extensions;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials.Interfaces;
using ISchedulerProvider = RenraZo.Xamarin.Infrastructure.Reactive.ISchedulerProvider;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    public class WelcomePageModel : ReactiveViewModel, IViewModel
    {
        private readonly IView _navigationService;
        private readonly IFormsInitializer _formsInitializer;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IErrorReporter _errorReporter;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IBrowser _browser;
        private readonly IServiceLocator _serviceLocator;

        [ObservableAsProperty] public bool IsBusy { get; }
        
        /// <summary>
        /// Fixed identifier for this view model.
        /// </summary>
        public string Id => "WelcomePage";
        public ReactiveCommand<Unit, Unit> Login { get; }

        public WelcomePageModel(
            IView navigationService,
            IFormsInitializer formsInitializer,
            ISchedulerProvider schedulerProvider,
            IErrorReporter errorReporter,
            IAppConfiguration appConfiguration,
            IBrowser browser,
            IServiceLocator? serviceLocator = null)
        {
            _navigationService = navigationService;
            _formsInitializer = formsInitializer;
            _schedulerProvider = schedulerProvider;
            _errorReporter = errorReporter;
            _appConfiguration = appConfiguration;
            _browser = browser;
            // Falls back to the global locator when none is injected.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // IsBusy is the inverse of the initializer's IsInitialized value and is updated on the main
            // thread.
            this
                .WhenAnyValue(x => x._formsInitializer.IsInitialized)
                .Select(isInitialized => !isInitialized)
                .ObserveOn(schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.IsBusy, scheduler: _schedulerProvider.MainThread);

            // Resolved once at construction, so every Login invocation pushes the same opt-in page
            // model instance.
            var optInPageViewModel = _serviceLocator.GetInstance<OptInPageModel>();

            // The command ignores its Unit parameter and completes when the navigation observable
            // completes, delivering its output on the main thread.
            Login = ReactiveCommand.CreateFromObservable<Unit, Unit>(
                p => _navigationService.PushPage(optInPageViewModel, null, false, true),
                outputScheduler: _schedulerProvider.MainThread);

            // Handling ThrownExceptions here stops ReactiveUI from rethrowing a failed push
            // through its default handler; the error is only tracked, and the command remains
            // usable.
            Login.ThrownExceptions.Subscribe(e =>
            {
                _errorReporter.TrackError(e!);
            });

            Login.SubscribeSafeErrorReporting();
       }
    }
}
