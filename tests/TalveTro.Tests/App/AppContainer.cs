/*
 * Builds the app's Autofac container the way the Android bootstrapper does, then swaps the
 * platform's services for recording or do-nothing fakes so that tests drive the real app services
 * against them. The fakes are registered after Bootstrapper.Bootstrap, and Autofac resolves the
 * last registration for a service, so the fakes win. Building also sets process-wide state (the
 * common service locator, App.Container and RxApp's main-thread scheduler), so static lookups see
 * whichever Build ran last. LoadSites and Next let a test wait for the app's own notifications.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Bootstrap;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.MigrationStatus;
using RenraZo.Mobile.TalveTro.Services.Analytics;
using RenraZo.Mobile.TalveTro.Services.Authentication;
using RenraZo.Mobile.TalveTro.Services.AppSettings;
using RenraZo.Mobile.TalveTro.Services.Http;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace TalveTro.Tests.App
{
    /// <summary>
    /// The app's container as the Android bootstrapper builds it, with the platform's own services
    /// (navigation, popups, HTTP handlers, Firebase, the unlock sensor, Forms set-up, app settings)
    /// replaced by the small fakes below.
    /// </summary>
    public static class AppContainer
    {
        /// <param name="platform">Registers fakes of more of the platform's services.</param>
        public static IContainer Build(Action<ContainerBuilder> platform = null)
        {
            var builder = new ContainerBuilder();
            Bootstrapper.Bootstrap(builder);
            builder.RegisterType<LoopbackHandlers>().As<IMessageHandlerFactory>().SingleInstance();
            builder.RegisterType<NoFirebase>().As<IFirebaseAnalyticsService>().SingleInstance();
            builder.RegisterType<RecordingView>().AsSelf().As<IView>().SingleInstance();
            builder.RegisterType<RecordingPopups>().AsSelf().As<IStateAwarePopups>().SingleInstance();
            builder.RegisterType<PinOnlyPhone>().As<ILocalAuthenticationService>().SingleInstance();
            builder.RegisterType<FormsReady>().As<IFormsInitializer>().SingleInstance();
            builder.RegisterType<NoAppSettings>().As<IAppSettingsHelper>().SingleInstance();
            // This runs after the fakes and before the build, so a registration made here replaces
            // any fake for the same service.
            platform?.Invoke(builder);
            Bootstrapper.RegisterSplatAdapter(builder);
            var container = builder.Build();
            Bootstrapper.SetLocatorLifetime(container);
            var locator = new AutofacServiceLocator(container);
            // Lookups through ServiceLocator are global, so a later Build in the same process
            // replaces this locator.
            ServiceLocator.SetLocatorProvider(() => locator);
            RenraZo.Mobile.TalveTro.App.Container = container;
            Bootstrapper.PostContainerBuild();
            // A device host started earlier in this process may have set the phone's main thread.
            RxApp.MainThreadScheduler = CurrentThreadScheduler.Instance;
            return container;
        }

        /// <summary>As the startup coordinator does: the migration states first, then the sites.</summary>
        public static async Task<IAccountsService> LoadSites(IContainer container)
        {
            await container.Resolve<IMigrationStatusController>().GetMigrationStatuses();
            var accounts = container.Resolve<IAccountsService>();
            // This subscribes before Execute so that the notification the refresh sends is caught;
            // a value sent before this line would not count.
            var loaded = Next(accounts.LoadingNotifications);
            await accounts.Refresh.Execute();
            Xunit.Assert.False((await loaded).IsErrored);
            return accounts;
        }

        /// <summary>The first value the source sends from now on, or a failure after ten seconds.</summary>
        public static Task<T> Next<T>(IObservable<T> source) =>
            System.Reactive.Threading.Tasks.TaskObservableExtensions.ToTask(source.FirstAsync().Timeout(TimeSpan.FromSeconds(10)));
    }

    public class LoopbackHandlers : IMessageHandlerFactory
    {
        /// <summary>
        /// Redirects come back to the caller as responses instead of being followed.
        /// </summary>
        public HttpMessageHandler Create() => new HttpClientHandler { AllowAutoRedirect = false };
    }

    public class NoFirebase : IFirebaseAnalyticsService
    {
        public void LogEvent(string eventId) { }

        public void LogEvent(string eventId, string paramName, string value) { }

        public void LogEvent(string eventId, IDictionary<string, string> parameters) { }

        public void SetUserId(string userId) { }
    }

    public class NoAppSettings : IAppSettingsHelper
    {
        public void OpenAppSettings() { }
    }

    /// <summary>A phone with no fingerprint or face sensor.</summary>
    public class PinOnlyPhone : ILocalAuthenticationService
    {
        public LocalAuthenticationType GetLocalAuthType() => LocalAuthenticationType.Pin;

        /// <summary>
        /// Every authentication attempt reports Failed.
        /// </summary>
        public Task<AuthenticationStatus> Authenticate() => Task.FromResult(AuthenticationStatus.Failed);
    }

    public class FormsReady : IFormsInitializer
    {
        public bool IsInitialized => true;

        public Task PostInitialiseSetUp() => Task.CompletedTask;
    }

    /// <summary>The pages pushed, in order.</summary>
    public class RecordingView : IView
    {
        public List<object> Pushed { get; } = new List<object>();

        public IObservable<Unit> PushPage(object viewModel, string contract = null, bool resetStack = false, bool animated = true, bool sleepAfterPush = false) => Push(viewModel);

        public IObservable<Unit> PushModal(object viewModel, string contract = null, bool animated = true) => Push(viewModel);

        public IObservable<Unit> PopPage(bool animated = true) => Observable.Return(Unit.Default);

        public IObservable<Unit> PopModal(bool animated = true) => Observable.Return(Unit.Default);

        /// <summary>
        /// The start page is recorded as an ordinary push.
        /// </summary>
        public IObservable<Unit> SetStartPage(object viewModel, object host) => Push(viewModel);

        private IObservable<Unit> Push(object viewModel)
        {
            // The page is recorded when the call is made, not on subscription, so it counts even
            // if the returned observable is never awaited. Pops leave the list alone, so Pushed is
            // a history and not the current stack.
            Pushed.Add(viewModel);
            return Observable.Return(Unit.Default);
        }
    }

    /// <summary>The popup keys pushed and not popped yet.</summary>
    public class RecordingPopups : IStateAwarePopups
    {
        public List<string> Shown { get; } = new List<string>();

        /// <summary>What a push waits for while its popup opens.</summary>
        public Task Opening { get; set; } = Task.CompletedTask;

        public Task PushAsync(string pageKey, bool animate = true)
        {
            // Shown is updated before the returned task is awaited. If a test sets Opening to an
            // unfinished task, the key already counts as shown while the push is still waiting.
            Shown.Add(pageKey);
            return Opening;
        }

        public Task PopAsync()
        {
            // A pop with nothing shown does nothing. Otherwise the most recent push is removed,
            // whatever its key.
            if (Shown.Count > 0)
                Shown.RemoveAt(Shown.Count - 1);
            return Task.CompletedTask;
        }

        /// <summary>
        /// This stays true while any entry has the key, so a key pushed twice is still shown after
        /// one pop.
        /// </summary>
        public bool IsPopupShown(string pageKey) => Shown.Contains(pageKey);

        /// <summary>
        /// Popup set-up is ignored, so any key can be pushed without configuring it first.
        /// </summary>
        public void ConfigurePopups(string key, Type popupPage, bool keepOpen = false) { }
    }
}
