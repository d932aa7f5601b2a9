/*
 * Builds the Autofac container for the Android app and makes it the global service locator.
 * Android-only services and the name-based view locator are registered around the shared
 * registrations from Bootstrapper.Bootstrap. The container is then built and published through
 * ServiceLocator and App.Container. The root view model is set last, because its registry is
 * fetched through ServiceLocator.Current, which only works once the provider is installed.
 * BootLoader.StartApp resolves everything through this same locator, so Bootstrap must run before
 * it.
 */
using Android;
using Android.App;
using Android.Content.PM;
using Android.Gms.Common;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using TalveTro.Droid;
using TalveTro.Droid.Navigation;
using TalveTro.Droid.Services.Analytics;
using TalveTro.Droid.Services.Authentication;
using TalveTro.Droid.Services.AppSettings;
using TalveTro.Droid.Services.AppStore;
using TalveTro.Droid.Services.Browser;
using TalveTro.Droid.Services.Documents;
using TalveTro.Droid.Services.Forms;
using TalveTro.Droid.Services.Http;
using TalveTro.Droid.Services.Identity;
using TalveTro.Droid.Services.PushNotifications;
using TalveTro.Droid.Services.RateTheApp;
using TalveTro.Droid.Services.UserInterface;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Contracts;
using ReactiveUI;
using RenraZo.Mobile.TalveTro;
using RenraZo.Mobile.TalveTro.Bootstrap;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Navigation;
using RenraZo.Mobile.TalveTro.Pages.Login;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Services.Analytics;
using RenraZo.Mobile.TalveTro.Services.AppSettings;
using RenraZo.Mobile.TalveTro.Services.AppStore;
using RenraZo.Mobile.TalveTro.Services.Authentication;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.Documents;
using RenraZo.Mobile.TalveTro.Services.Http;
using RenraZo.Mobile.TalveTro.Services.Identity;
using RenraZo.Mobile.TalveTro.Services.RateTheApp;
using RenraZo.Mobile.TalveTro.Services.PushNotifications;
using RenraZo.Xamarin.Identity;
using RenraZo.Xamarin.Infrastructure.Reactive.Interfaces;
using RenraZo.Xamarin.Infrastructure.SecureStore;
using System;
using IContainer = Autofac.IContainer;

namespace TalveTro.Droid.Bootstrap
{
    public static class AndroidBootstrapper
    {
        public static bool IsOracleInit { get; set; }

        public static IContainer Bootstrap()
        {
            ContainerBuilder builder = new Autofac.ContainerBuilder();
            // Created once outside the lambda, so every resolution of IMessageHandlerFactory
            // returns this same object.
            MessageHandlerFactory messageHandlerFactory = new MessageHandlerFactory();
            builder.Register(c => messageHandlerFactory).As<IMessageHandlerFactory>().SingleInstance();
            // Maps a page model to a type by name alone: "LoginPageModel" becomes
            // "TalveTro.Droid.LoginActivity" for screens and "TalveTro.Droid.LoginDialogFragment"
            // for dialogs. Type.GetType without an assembly name only searches the calling
            // assembly and mscorlib, so the target class must live in this assembly under exactly
            // that namespace, or null is returned.
            AndroidViewLocator viewLocator = new AndroidViewLocator(x => Type.GetType("TalveTro.Droid." + x.Name.Replace("PageModel", "Activity")), x => Type.GetType("TalveTro.Droid." + x.Name.Replace("PageModel", "DialogFragment")));
            // The same viewLocator object is registered here and also passed directly into
            // NavigationViewService below, so both use one locator.
            builder.Register(c => viewLocator).As<IAndroidViewLocator>()
                                             .SingleInstance();

            // One NavigationViewService instance serves as itself, IView and IViewRegistry. The
            // IView that BootLoader resolves and the IViewRegistry fetched at the end of Bootstrap
            // are therefore the same object.
            builder.Register(c => new NavigationViewService(RxApp.MainThreadScheduler, System.Reactive.Concurrency.Scheduler.Default, viewLocator))
                .AsSelf()
                .As<RenraZo.Xamarin.Infrastructure.Reactive.IView>()
                .As<IViewRegistry>()
                .SingleInstance();

            // Shared bootstrapping for iOS and Android
            Bootstrapper.Bootstrap(builder);

            // Registered after the shared bootstrapping. If the shared code registers any of the
            // same services, Autofac's last-registration-wins default makes these Android types
            // the ones resolved.
            builder.RegisterType<CustomBrowser>().As<Xamarin.Essentials.Interfaces.IBrowser>().SingleInstance();

            // Device-specific singletons
            builder.RegisterType<DroidFirebaseAnalyticsService>().As<IFirebaseAnalyticsService>().SingleInstance();

            builder.RegisterType<ViewModelLocator>().AsSelf().SingleInstance();

            builder.RegisterType<LocalAuthenticationService>().As<ILocalAuthenticationService>().SingleInstance();
            builder.RegisterType<FormsInitializer>().As<IFormsInitializer>().SingleInstance();

            builder.RegisterType<WebViewCookies>().As<IWebViewCookies>().SingleInstance();
            builder.RegisterType<AndroidSecureStore>().As<ISecureStore>().SingleInstance();

            builder.RegisterType<PdfLauncher>().As<IPdfLauncher>().SingleInstance();
            builder.RegisterType<SnackbarImpl>().As<ISnackbar>().SingleInstance();

            builder.RegisterType<RateTheAppService>().As<IRateTheAppService>().SingleInstance();

            builder.RegisterType<NotificationHubService>().As<INotificationHubService>().SingleInstance();

            builder.RegisterType<MainPageNavigation>().As<IMainPageNavigation>().SingleInstance();

            builder.RegisterType<AndroidStateAwarePopups>().As<IStateAwarePopups>().SingleInstance();

            builder.RegisterType<AppSettingsHelper>().As<IAppSettingsHelper>().SingleInstance();
            builder.RegisterType<AppStore>().As<IAppStore>().SingleInstance();

            // Registered as singletons, so each resolution returns the same fragment instance for
            // the life of the container.
            builder.RegisterType<SiteSelectionDialogFragment>().AsSelf().SingleInstance();
            builder.RegisterType<FullscreenErrorDialogFragment>().AsSelf().SingleInstance();
            builder.RegisterType<ServiceOutageDialogFragment>().AsSelf().SingleInstance();
            builder.RegisterType<SubmitMeterReadingDialogFragment>().AsSelf().SingleInstance();
            builder.RegisterType<TariffDetailsDialogFragment>().AsSelf().SingleInstance();
            builder.RegisterType<DirectDebitReviewDialogFragment>().AsSelf().SingleInstance();
            // Must come before Build, since an Autofac builder takes no further registrations once
            // built.
            Bootstrapper.RegisterSplatAdapter(builder);
            // Build is called once, and the resulting container is shared by the locator wrapper,
            // App.Container and the return value.
            IContainer locator = builder.Build();
            Bootstrapper.SetLocatorLifetime(locator);
            AutofacServiceLocator csl = new AutofacServiceLocator(locator);
            // The lambda captures one AutofacServiceLocator, so ServiceLocator.Current always
            // hands back the same wrapper over this container.
            ServiceLocator.SetLocatorProvider(() => csl);
            App.Container = locator;
            Bootstrapper.PostContainerBuild();
            // Resolving this works only because the locator provider was set above; the result is
            // the NavigationViewService singleton.
            IViewRegistry vs = ServiceLocator.Current.GetInstance<IViewRegistry>();
            vs.SetRootViewModel(App.Locator.Main);
            return locator;
        }
    }
}
