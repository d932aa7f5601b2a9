/*
 * Wraps Acr.UserDialogs alerts, confirms and action sheets so that an open dialog is hidden when
 * the app resumes. Each wrapped call creates its own CancellationTokenSource and subscribes to the
 * lifecycle observer's notifications on the main-thread scheduler. A Resumed event cancels that
 * token and disposes the subscription. When the dialog task completes, the subscription is
 * disposed and the using block releases the token source. BaseConfirmAsync has none of this, so
 * its confirm stays open across a resume.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Framework
{
    public class StateAwareDialogs : IStateAwareDialogs
    {
        /// <summary>
        /// The scheduler provider, the dialog service and the lifecycle event source all come in
        /// through the constructor and are used by every dialog call below.
        /// </summary>
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IUserDialogs _dialogs;
        private readonly IApplicationLifecycleObserver _applicationLifecycleObserver;

        public StateAwareDialogs(ISchedulerProvider schedulerProvider, IUserDialogs dialogs, IApplicationLifecycleObserver applicationLifecycleObserver)
        {
            _schedulerProvider = schedulerProvider;
            _dialogs = dialogs;
            _applicationLifecycleObserver = applicationLifecycleObserver;
        }

        /// <summary>
        /// A null title becomes an empty string and a null OK text becomes the library default,
        /// then the call goes to the config overload that handles resume.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            return AlertAsync(new AlertConfig
            {
                Message = message,
                Title = title ?? string.Empty,
                OkText = okText ?? AlertConfig.DefaultOkText
            });
        }

        public async Task AlertAsync(AlertConfig config)
        {

            // One token source per dialog, so a resume only cancels the dialog that was open when
            // it arrived.
            using (var cancellationTokenSource = new CancellationTokenSource())
            {
                // The variable is declared as null first so that the lambda can capture it and
                // dispose its own subscription once Resumed arrives.
                IDisposable lifecycleSubscription = null;
                // ObserveOn moves the handling of each lifecycle event onto the provider's
                // main-thread scheduler before the token is cancelled.
                lifecycleSubscription = _applicationLifecycleObserver.LifecycleNotifications
                                                                      .ObserveOn(_schedulerProvider.MainThread)
                                                                      .Subscribe(lifecycleEvent =>
                                                                      {
                                                                          if (lifecycleEvent == LifecycleEvent.Resumed)
                                                                          {
                                                                              //Hide the dialog by cancelling the token
                                                                              cancellationTokenSource?.Cancel();
                                                                              // This disposal stops further events for this
                                                                              // dialog, and the later Dispose after the await
                                                                              // becomes a repeat call, which Rx subscriptions
                                                                              // accept.
                                                                              lifecycleSubscription?.Dispose();
                                                                          }
                                                                      });


                await _dialogs.AlertAsync(config, cancellationTokenSource.Token);
                // Ends the subscription once the alert closes, so that a later resume no longer
                // reaches this dialog's token source.
                lifecycleSubscription.Dispose();
            }
        }

        /// <summary>
        /// Shows a confirm with no token and no lifecycle subscription. Null cancel and OK texts
        /// fall back to the ConfirmConfig defaults, and the title is passed through as given.
        /// </summary>
        public async Task<bool> BaseConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            return await _dialogs.ConfirmAsync(new ConfirmConfig
            {
                Message = message,
                Title = title,
                CancelText = cancelText ?? ConfirmConfig.DefaultCancelText,
                OkText = okText ?? ConfirmConfig.DefaultOkText
            });
        }

        /// <summary>
        /// Uses the same defaults as BaseConfirmAsync but sends the call to the overload that hides
        /// the dialog on resume.
        /// </summary>
        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            return ConfirmAsync(new ConfirmConfig
            {
                Message = message,
                Title = title,
                CancelText = cancelText ?? ConfirmConfig.DefaultCancelText,
                OkText = okText ?? ConfirmConfig.DefaultOkText
            });
        }

        public async Task<bool> ConfirmAsync(ConfirmConfig config)
        {

            using (var cancellationTokenSource = new CancellationTokenSource())
            {
                IDisposable lifecycleSubscription = null;
                lifecycleSubscription = _applicationLifecycleObserver.LifecycleNotifications
                                                                      .ObserveOn(_schedulerProvider.MainThread)
                                                                      .Subscribe(lifecycleEvent =>
                                                                      {
                                                                          if (lifecycleEvent == LifecycleEvent.Resumed)
                                                                          {
                                                                              //Hide the dialog by cancelling the token
                                                                              cancellationTokenSource?.Cancel();
                                                                              lifecycleSubscription?.Dispose();
                                                                          }
                                                                      });


                // The user's choice is taken from the library. The subscription is dropped only
                // after the dialog task completes, and then the choice is returned.
                var dialogResult = await _dialogs.ConfirmAsync(config, cancellationTokenSource.Token);
                lifecycleSubscription.Dispose();
                return dialogResult;
            }
        }

        /// <summary>
        /// Follows the same resume handling as AlertAsync and returns the library's string result
        /// for the action sheet unchanged.
        /// </summary>
        public async Task<string> ActionSheetAsync(string title, string cancel, string destructive, params string[] buttons)
        {
            using (var cancellationTokenSource = new CancellationTokenSource())
            {
                IDisposable lifecycleSubscription = null;
                lifecycleSubscription = _applicationLifecycleObserver.LifecycleNotifications
                                                                      .ObserveOn(_schedulerProvider.MainThread)
                                                                      .Subscribe(lifecycleEvent =>
                                                                      {
                                                                          if (lifecycleEvent == LifecycleEvent.Resumed)
                                                                          {
                                                                              //Hide the dialog by cancelling the token
                                                                              cancellationTokenSource?.Cancel();
                                                                              lifecycleSubscription?.Dispose();
                                                                          }
                                                                      });


                // The token goes before the params buttons, matching the library overload that
                // accepts a cancellation token.
                var dialogResult = await _dialogs.ActionSheetAsync(title, cancel, destructive, cancellationTokenSource.Token, buttons);
                lifecycleSubscription.Dispose();
                return dialogResult;

            }
        }


    }
}
