/*
 * Shows popups as Android dialog fragments stacked over the current screen. PushAsync looks up the
 * registration stored by ConfigurePopups under a key, builds a PopupDialogFragment for its popup
 * type, shows it tagged with that key and pushes it on popupStack. PopAsync dismisses only the top
 * one. Each push replaces the single lifecycle subscription, so lifecycle notifications feed
 * OnLifecycleEvent for the newest popup, and PopAsync ends it. Push and pop take the same lock, so
 * their stack changes do not interleave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using AndroidX.Fragment.App;
using Plugin.CurrentActivity;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using RenraZo.Xamarin.Infrastructure.Reactive.Interfaces;
using RenraZo.Xamarin.Infrastructure.SecureStore;

namespace TalveTro.Droid.Navigation
{
    public class AndroidStateAwarePopups : BaseStateAwarePopups, IStateAwarePopups
    {
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IErrorReporter _errorReporter;
        private readonly IApplicationLifecycleObserver _applicationLifecycleObserver;

        private readonly Stack<DialogFragment> popupStack = new Stack<DialogFragment>();

        public AndroidStateAwarePopups(ISchedulerProvider schedulerProvider, IErrorReporter errorReporter, IApplicationLifecycleObserver applicationLifecycleObserver)
        {
            _schedulerProvider = schedulerProvider;
            _errorReporter = errorReporter;
            _applicationLifecycleObserver = applicationLifecycleObserver;
        }

        /// <summary>
        /// For example, a popup type FooPopup yields a new PopupDialogFragment&lt;FooPopup&gt;;
        /// Activator needs a public parameterless constructor on that type.
        /// </summary>
        private DialogFragment CreatePopUp(Type popupType)
        {
            var fragmentType = typeof(PopupDialogFragment<>);
            var specificType = fragmentType.MakeGenericType(popupType);
            return Activator.CreateInstance(specificType) as DialogFragment;
        }

        /// <summary>
        /// Shows the popup configured for the key over the current screen, on the main thread, and
        /// closes it on the next resume unless its registration keeps it open.
        /// </summary>
        public Task PushAsync(string pageKey, bool animate = true)
        {
            return Observable.Start(() =>
            {
                lock (_popupsByKey)
                {
                    // An unconfigured key throws here, faulting the returned task.
                    var registration = _popupsByKey[pageKey];
                    var activity = CrossCurrentActivity.Current.Activity as FragmentActivity
                        ?? throw new InvalidOperationException("No screen to show " + pageKey + " over.");
                    var popup = CreatePopUp(registration.PopupType);
                    // The key becomes the fragment tag, which IsPopupShown matches on.
                    popup.Show(activity.SupportFragmentManager, pageKey);
                    popupStack.Push(popup);
                    CurrentPopupRegistration = registration;
                    // Disposing the old subscription first keeps at most one lifecycle
                    // subscription alive.
                    StopTrackingLifecycle();
                    _lifecycleSubscription = _applicationLifecycleObserver.LifecycleNotifications
                        .SelectMany(OnLifecycleEvent)
                        .Subscribe(_ => { }, _errorReporter.TrackError);
                }
            }, _schedulerProvider.MainThread).ToTask();
        }

        public override Task PopAsync()
        {
            lock (_popupsByKey)
            {
                StopTrackingLifecycle();
                // On an empty stack nothing is dismissed, but tracking still stops and the
                // registration is still cleared.
                popupStack.TryPop(out var popup);
                if (popup != null)
                {
                    popup.Dismiss();
                }

                // Cleared even when older popups remain on the stack.
                CurrentPopupRegistration = null;
                return Task.CompletedTask;
            }
        }

        public override bool IsPopupShown(string pageKey)
        {
            // Searches the whole stack, not just the top popup.
            return popupStack.FirstOrDefault(p => p.Tag == pageKey) != null;
        }

        void IStateAwarePopups.ConfigurePopups(string key, Type popupPage, bool keepOpen)
        {
            ConfigurePopups(key, popupPage, keepOpen);
        }
    }
}
