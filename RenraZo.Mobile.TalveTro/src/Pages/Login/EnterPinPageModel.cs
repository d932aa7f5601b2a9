/*
 * Takes the first PIN entry and hands it to a new confirmation page. OnPinEntered stores the value
 * in EnteredPin, then schedules work on the main-thread scheduler. That work resolves a
 * ConfirmPinPageModel from the service locator, copies EnteredPin into it and pushes it. The
 * copied value is what ConfirmPinPageModel.OnComplete later compares the second entry against.
 */
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Extensions;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.Authentication;
using RenraZo.Mobile.TalveTro.Services.FirstRun;
using RenraZo.Mobile.TalveTro.Services.User;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    public class EnterPinPageModel : ReactiveViewModel, IViewModel
    {
        // Dependency declaration
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly ILocalAuthenticationService _localAuthenticationService;
        private readonly IFirstRunService _firstRunService;
        private readonly IUserInfoService _userInfoService;
        private readonly IView _navigationService;
        private readonly ViewModelLocator _viewModelLocator;
        private readonly IStateAwareDialogs _dialogs;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IServiceLocator _serviceLocator;

        public string Id => "EnterPinPage";
        
        // Constructor
        public EnterPinPageModel(ISchedulerProvider schedulerProvider,
            ILocalAuthenticationService localAuthenticationService,
            IFirstRunService firstRunService,
            IUserInfoService userInfoService,
            IView navigationService,
            ViewModelLocator viewModelLocator,
            IStateAwareDialogs dialogs,
            IAnalyticsTracker analyticsTracker,
            IServiceLocator serviceLocator = null)
        {
            _schedulerProvider = schedulerProvider;
            _localAuthenticationService = localAuthenticationService;
            _firstRunService = firstRunService;
            _userInfoService = userInfoService;
            _navigationService = navigationService;
            _viewModelLocator = viewModelLocator;
            _dialogs = dialogs;
            _analyticsTracker = analyticsTracker;
            // Without an injected locator, the global ServiceLocator.Current is used to resolve
            // the confirmation page.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;
        }

        /// <summary>
        /// [Reactive] makes setting this property raise a change notification.
        /// </summary>
        [Reactive]
        public string EnteredPin { get; set; }

        public void OnPinEntered(string enteredPin)
        {
            // Set before scheduling because the scheduled work reads this property, not the
            // parameter. If it changes again before that work runs, the newer value is the one
            // passed on.
            EnteredPin = enteredPin;
            
            // The scheduling result is not kept, so the method returns without waiting for the
            // push.
            _schedulerProvider.MainThread.ScheduleAsync(async (ctrl, ct) => {
                
                // Now create the "Confirm PIN" page
                var confirmPinPage = _serviceLocator.GetInstance<ConfirmPinPageModel>();
                // Without this copy, the confirmation page's EnteredPin stays unset, and
                // OnComplete would compare the second entry against null.
                confirmPinPage.EnteredPin = EnteredPin;
                
                await _navigationService.PushPage(confirmPinPage);
                // Nothing needs cleaning up after the push, so an empty disposable satisfies the
                // callback's return type.
                return Disposable.Empty;
            });
        }
    }
}
