using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;

namespace RenraZo.Mobile.TalveTro.Framework
{
    /// <summary>
    /// How a popup type is registered under a key, and whether it survives a resume.
    /// </summary>
    public class PopupRegistration
    {
        public Type PopupType { get; set; }
        public bool KeepOpen { get; set; }
    }

    /// <summary>
    /// Base popup implementation which deals with lifecycle states and maintaining popup state
    /// </summary>
    public abstract class BaseStateAwarePopups
    {
        protected IDisposable _lifecycleSubscription;
        protected readonly Dictionary<string, PopupRegistration> _popupsByKey = new Dictionary<string, PopupRegistration>();
        protected PopupRegistration CurrentPopupRegistration { get; set; }


        /// <summary>
        /// Configures the key for the PopupPage.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="popupPage">The PopupPage Type you want to have available with this key.</param>
        /// <param name="keepOpen">If set to <c>true</c> when the app resumes the popup will stay open providing that the key hasn't changed</param>
        public void ConfigurePopups(string key, Type popupPage, bool keepOpen = false)
        {
            // The lock serialises registrations so concurrent calls don't corrupt the dictionary.
            lock (_popupsByKey)
            {
                var popupRegistration = new PopupRegistration
                {
                    PopupType = popupPage,
                    KeepOpen = keepOpen
                };

                // Registering an existing key replaces its entry, so the last registration for a
                // key wins.
                if (_popupsByKey.ContainsKey(key))
                {
                    _popupsByKey[key] = popupRegistration;
                    return;
                }

                _popupsByKey.Add(key, popupRegistration);
            }
        }

        protected void StopTrackingLifecycle()
        {
            _lifecycleSubscription?.Dispose();
            _lifecycleSubscription = null;
        }

        /// <summary>
        /// Only Resumed is acted on. The current popup is closed and tracking stops unless its
        /// registration asked to stay open.
        /// </summary>
        protected async Task<Unit> OnLifecycleEvent(LifecycleEvent lifecycleEvent)
        {
            if (lifecycleEvent != LifecycleEvent.Resumed) return Unit.Default;

            // With no current registration the popup is still popped, so KeepOpen applies only to
            // a known registration.
            if (CurrentPopupRegistration != null && CurrentPopupRegistration.KeepOpen)
                return Unit.Default;

            // Tracking stops after the pop, so each resume closes at most one popup before the
            // subscription is dropped.
            await PopAsync();
            StopTrackingLifecycle();
            return Unit.Default;
        }

        /// <summary>
        /// Determines if the popup associated with the given page key is already being shown.
        /// </summary>
        /// <returns><c>true</c>, if given popup is being shown, <c>false</c> otherwise.</returns>
        /// <param name="pageKey">The key given for the popup during registration.</param>
        public abstract bool IsPopupShown(string pageKey);

        public abstract Task PopAsync();
    }
}
