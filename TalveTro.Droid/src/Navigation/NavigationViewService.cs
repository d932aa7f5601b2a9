using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using AndroidX.Fragment.App;
using Plugin.CurrentActivity;
using RenraZo.Xamarin.Infrastructure.Reactive;
using RenraZo.Xamarin.Infrastructure.Reactive.Interfaces;

namespace TalveTro.Droid.Navigation
{
    /// <summary>
    /// Navigation by page model on Android: a page is an Activity started from the current one, a
    /// modal is a dialog fragment shown over it. Every change runs on the main scheduler, whatever
    /// thread asks for it.
    /// </summary>
    public class NavigationViewService : IView, IViewRegistry
    {
        private const string ViewModelKey = "TalveTro.Droid.ViewModel";
        private static readonly TimeSpan SleepAfterPush = TimeSpan.FromMilliseconds(500);

        // The page model a started activity was pushed with, until that activity takes it.
        private static readonly ConcurrentDictionary<string, object> _pushedViewModels = new ConcurrentDictionary<string, object>();

        private readonly IScheduler _mainScheduler;
        private readonly IScheduler _backgroundScheduler;
        private readonly IAndroidViewLocator _viewLocator;
        private readonly Stack<DialogFragment> _modals = new Stack<DialogFragment>();

        public NavigationViewService(IScheduler mainScheduler, IScheduler backgroundScheduler, IAndroidViewLocator viewLocator)
        {
            _mainScheduler = mainScheduler;
            _backgroundScheduler = backgroundScheduler;
            _viewLocator = viewLocator;
        }

        public object RootViewModel { get; private set; }

        /// <summary>
        /// The page model the activity was started with, or null (an activity the system started).
        /// </summary>
        public static object TakeViewModel(Intent intent)
        {
            var key = intent?.GetStringExtra(ViewModelKey);
            return key != null && _pushedViewModels.TryRemove(key, out var viewModel) ? viewModel : null;
        }

        public void SetRootViewModel(object viewModel)
        {
            RootViewModel = viewModel;
        }

        public IObservable<Unit> SetStartPage(object viewModel, object host)
        {
            // The start page replaces the whole task, the splash screen included.
            return OnMain(() => Start(host as Context ?? CurrentActivity, viewModel, null, true, false));
        }

        public IObservable<Unit> PushPage(object viewModel, string contract = null, bool resetStack = false, bool animated = true, bool sleepAfterPush = false)
        {
            var push = OnMain(() => Start(CurrentActivity, viewModel, contract, resetStack, animated));
            return sleepAfterPush
                ? push.Concat(Observable.Timer(SleepAfterPush, _backgroundScheduler).Select(_ => Unit.Default))
                : push;
        }

        public IObservable<Unit> PopPage(bool animated = true)
        {
            return OnMain(() => CurrentActivity?.Finish());
        }

        public IObservable<Unit> PushModal(object viewModel, string contract = null, bool animated = true)
        {
            return OnMain(() =>
            {
                var view = _viewLocator.ResolveModal(viewModel, contract)
                    ?? throw new InvalidOperationException("No dialog fragment shows " + viewModel.GetType().Name + ".");
                var fragment = (DialogFragment)view;
                view.ViewModel = viewModel;
                // The fragments are single instances: one already on screen only takes the new page model.
                if (fragment.IsAdded)
                {
                    return;
                }

                var activity = CurrentActivity as FragmentActivity
                    ?? throw new InvalidOperationException("No activity to show " + viewModel.GetType().Name + " over.");
                fragment.ShowNow(activity.SupportFragmentManager, viewModel.GetType().Name);
                _modals.Push(fragment);
            });
        }

        public IObservable<Unit> PopModal(bool animated = true)
        {
            return OnMain(() =>
            {
                // A modal the user already closed (back) is skipped.
                while (_modals.TryPop(out var modal))
                {
                    if (modal.IsAdded)
                    {
                        modal.DismissAllowingStateLoss();
                        return;
                    }
                }
            });
        }

        private static Activity CurrentActivity => CrossCurrentActivity.Current.Activity;

        private void Start(Context from, object viewModel, string contract, bool resetStack, bool animated)
        {
            var activityType = _viewLocator.ResolveViewType(viewModel, contract)
                ?? throw new InvalidOperationException("No activity shows " + viewModel.GetType().Name + ".");
            var key = Guid.NewGuid().ToString("N");
            _pushedViewModels[key] = viewModel;
            var intent = new Intent(from, activityType).PutExtra(ViewModelKey, key);
            if (resetStack)
            {
                intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
            }
            else if (!(from is Activity))
            {
                // Started from outside an activity (none is current), it needs a task of its own.
                intent.AddFlags(ActivityFlags.NewTask);
            }

            if (!animated)
            {
                intent.AddFlags(ActivityFlags.NoAnimation);
            }

            (from ?? Application.Context).StartActivity(intent);
        }

        private IObservable<Unit> OnMain(Action action)
        {
            return Observable.Start(action, _mainScheduler);
        }
    }
}
