using System;
using System.Linq;
using System.Reflection;
using Acr.UserDialogs;
using Akavache;
using Akavache.Sqlite3;
using Autofac;
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.XamForms;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Dashboard;
using RenraZo.Mobile.TalveTro.Pages.Login;
using RenraZo.Mobile.TalveTro.Pages.Migration;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.DateTimeProvider;
using RenraZo.Mobile.TalveTro.Services.DirectDebit;
using RenraZo.Mobile.TalveTro.Services.MeterReading;
using RenraZo.Mobile.TalveTro.Services.MigrationStatus;
using RenraZo.Mobile.TalveTro.Services.PushNotifications;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Xamarin.Identity;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Rg.Plugins.Popup.Pages;
using Splat;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Bootstrap
{
    /// <summary>
    /// The registrations both platforms share. The platform registers its own services (navigation,
    /// the phone's features) after Bootstrap, so for a service registered twice the platform's wins.
    /// </summary>
    public static class Bootstrapper
    {
        private static AutofacSplatResolver _splatResolver;

        public static void Bootstrap(ContainerBuilder builder)
        {
            builder.RegisterType<SchedulerProvider>().As<ISchedulerProvider>().SingleInstance();
            builder.Register(_ => UserDialogs.Instance).As<IUserDialogs>().SingleInstance();
            builder.RegisterType<SQLiteEncryptedBlobCache>().As<IBlobCache>().SingleInstance();
            builder.Register(_ => Serilog.Log.Logger).As<Serilog.ILogger>();
            builder.RegisterType<ViewModelLocator>().AsSelf().SingleInstance();

            // The phone, through the interfaces over Xamarin.Essentials.
            builder.RegisterTypes(typeof(BrowserImplementation), typeof(ClipboardImplementation), typeof(ConnectivityImplementation),
                    typeof(DeviceInfoImplementation), typeof(FlashlightImplementation), typeof(PhoneDialerImplementation),
                    typeof(VersionTrackingImplementation))
                .AsImplementedInterfaces().SingleInstance();

            // The services library: settings, sign-in, logging, HTTP, queries and commands.
            builder.RegisterAssemblyTypes(typeof(AppConfiguration).Assembly)
                .Where(t => t.GetInterfaces().Any(IsServiceInterface))
                .As(t => t.GetInterfaces().Where(IsServiceInterface))
                .SingleInstance();
            builder.RegisterType<IdentityService>().As<IIdentityService>().SingleInstance();

            // The app's services and caches.
            builder.RegisterTypes(
                    typeof(ApplicationLifecycleObserver), typeof(StateAwareDialogs), typeof(ConnectivityMonitor), typeof(ReportIssueService),
                    typeof(DateTimeProvider), typeof(CacheController), typeof(AccountsService), typeof(AlertsCache), typeof(UsageCache),
                    typeof(MeterRegistersCache), typeof(AppContentCache), typeof(TariffDetailsCache), typeof(MigrationContentCache),
                    typeof(ServiceStatusController), typeof(SmartNotificationService), typeof(MigrationStatusController),
                    typeof(DirectDebitReviewService), typeof(MeterReadingService), typeof(RegistersService), typeof(ApiErrorHandler),
                    typeof(StartupCoordinator), typeof(MigrationInProgressPagePresenter))
                .As(t => t.GetInterfaces().Where(IsServiceInterface)).SingleInstance();

            // One instance of each page model and view model, so a page gets the model that was
            // set up before it was pushed; rows and cards get their own.
            builder.RegisterAssemblyTypes(typeof(Bootstrapper).Assembly)
                .Where(t => t.Namespace?.StartsWith("RenraZo.Mobile.TalveTro.Pages") == true && !t.IsAbstract
                            && typeof(ReactiveObject).IsAssignableFrom(t) && (t.Name.EndsWith("PageModel") || t.Name.EndsWith("ViewModel")))
                .AsSelf().SingleInstance();
            builder.RegisterType<AccountBalanceViewModel>().AsSelf();
            builder.RegisterAssemblyTypes(typeof(Bootstrapper).Assembly).Where(t => t.IsSubclassOf(typeof(SummaryItem))).AsSelf();
        }

        /// <summary>
        /// The app's and the maker's interfaces, and the services library's own (a few have no
        /// namespace).
        /// </summary>
        private static bool IsServiceInterface(Type type) =>
            type.Namespace?.StartsWith("RenraZo.") == true || type.Assembly == typeof(AppConfiguration).Assembly;

        /// <summary>
        /// Splat (and so ReactiveUI) resolves from the container once it is built, falling back to
        /// its own registrations; WhenActivated on the app's pages needs the activation fetcher.
        /// </summary>
        public static void RegisterSplatAdapter(ContainerBuilder builder)
        {
            builder.RegisterType<ActivationForViewFetcher>().As<IActivationForViewFetcher>().SingleInstance();
            _splatResolver = new AutofacSplatResolver(Locator.GetLocator());
            Locator.SetLocator(_splatResolver);
        }

        public static void SetLocatorLifetime(IContainer container)
        {
            _splatResolver.SetLifetimeScope(container);
        }

        /// <summary>
        /// Each popup key of ViewModelLocator opens the popup page named like it, with or without
        /// its "Popup" ending (AccountActionSelectorPopUp opens AccountActionSelector).
        /// </summary>
        public static void PostContainerBuild()
        {
            var popups = ServiceLocator.Current.GetInstance<IStateAwarePopups>();
            var popupPages = typeof(Bootstrapper).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(PopupPage))).ToList();
            var keys = typeof(ViewModelLocator).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.IsLiteral && f.Name.EndsWith("PageKey"))
                .Select(f => (string)f.GetRawConstantValue());

            foreach (var key in keys)
            {
                var name = key.EndsWith("Popup", StringComparison.OrdinalIgnoreCase) ? key.Substring(0, key.Length - "Popup".Length) : key;
                var page = popupPages.FirstOrDefault(t => t.Name == key || t.Name == name);
                if (page != null)
                    popups.ConfigurePopups(key, page, false);
            }
        }
    }
}
