/*
 * Hosts a usage view and a meter-readings view on one page and picks which to show from the
 * account's energy usage kind: both, smart only or legacy only. SetupPage builds the title and
 * segment choices, and OnViewAppearing and OnViewDisappearing pass the lifecycle on to the usage
 * and readings page models. The segment index setter drives ShowUsageOrReadings. A _hasLoaded flag
 * makes the child loads run only once. Logout and site-switch notifications from the cache
 * controller clear that flag, so the next appearance loads again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Extensions;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Readings;
using RenraZo.Mobile.TalveTro.Pages.SiteSelection;
using RenraZo.Mobile.TalveTro.Pages.Usage;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Syncfusion.XForms.Buttons;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Pages.UsageReadings
{
    /// <summary>
    /// Wraps the UsagePageModel and ReadingsPageModel passed to the constructor and forwards their
    /// appearing and disappearing calls, choosing which ones from the accounts service's
    /// EnergyUsage.
    /// </summary>
    public class UsageReadingsPageModel : ReactiveObject, INavigationAware, IUsageReadingsPageLoader, IReactiveViewModel
    {
        #region Fields

        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly UsagePageModel _usagePageModel;
        private readonly ReadingsPageModel _readingsPageModel;
        private readonly IAccountsService _accountsService;
        private readonly ICacheController _cacheController;
        private int _selectedSegmentIndex;
        /// <summary>
        /// Set before the child loads start, so repeated appearances do not start a second load. It
        /// is cleared on logout, on a site switch, or when a load fails.
        /// </summary>
        private bool _hasLoaded;
        /// <summary>
        /// Matches the first SfSegmentItem that SetupPage builds, which is the smart usage item.
        /// </summary>
        private const int SmartSegmentIndex = 0;

        #endregion Fields

        #region Properties

        public Action OnViewFullscreen { get; set; }
        public string Id => "UsageReadingsPage";
        public IDialogPresenter DialogPresenter { get; set; }

        [Reactive]
        public UsageOrReadings ShowUsageOrReadings { get; set; }

        [Reactive]
        public bool ShowPageChoice { get; set; }

        [Reactive]
        public string PageTitle { get; set; }

        /// <summary>
        /// The setter calls OnPageSelection even when the value is unchanged, so assigning the same
        /// index still recomputes ShowUsageOrReadings.
        /// </summary>
        public int SelectedSegmentIndex
        {
            get => _selectedSegmentIndex;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedSegmentIndex, value);
                OnPageSelection();
            }
        }

        [Reactive]
        public ObservableCollection<SfSegmentItem> SegmentOptions { get; set; }
        /// <summary>
        /// All means no segment is forced when the page appears. Any other value picks the segment
        /// in OnViewAppearing and is put back to All in OnViewDisappearing.
        /// </summary>
        public ServiceType ShowEnergyType { get; set; } = ServiceType.All;

        #endregion Properties

        public UsageReadingsPageModel(IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker, ISchedulerProvider schedulerProvider, UsagePageModel usagePageModel, ReadingsPageModel readingsPageModel, IAccountsService accountsService, ICacheController cacheController)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _usagePageModel = usagePageModel;
            _readingsPageModel = readingsPageModel;
            _accountsService = accountsService;
            _cacheController = cacheController;
            // Both handlers are observed on the main-thread scheduler, the same scheduler the load
            // in OnViewAppearing runs on.
            _cacheController.ResetUserDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(CacheEvents_OnLogout);
            _cacheController.ResetSiteDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(CacheEvents_OnSwitchSite);
        }

        private void CacheEvents_OnLogout(ResetUserData resetUserData)
        {
            _hasLoaded = false;
        }

        private void CacheEvents_OnSwitchSite(ResetSiteData resetSiteData)
        {
            _hasLoaded = false;
        }

        public void SetupPage()
        {
            // The segment chooser is only offered when the site has both smart and legacy
            // accounts.
            ShowPageChoice = _accountsService.EnergyUsage == EnergyUsageTypes.Both;

            switch (_accountsService.EnergyUsage)
            {
                case EnergyUsageTypes.Both:
                    PageTitle = "Usage";
                    // The title is the display name of the service of the first account with Smart
                    // status, followed by " Usage". The next line builds the readings title the
                    // same way from the first Projected account.
                    var smartTitle = _accountsService.SelectedSite.Accounts.Where(a => a.Smart == SmartStatus.Smart).Select(a => a.Service).FirstOrDefault().GetDisplayName() + " Usage";
                    var projectedSmartTitle = _accountsService.SelectedSite.Accounts.Where(a => a.Smart == SmartStatus.Projected).Select(a => a.Service).FirstOrDefault().GetDisplayName() + " Readings";
                    SegmentOptions = new ObservableCollection<SfSegmentItem>
                    {
                        new SfSegmentItem{Text = smartTitle},
                        new SfSegmentItem{Text =projectedSmartTitle}
                    };

                    // This goes through the setter, so the change notification and OnPageSelection
                    // run and ShowUsageOrReadings matches the smart segment.
                    SelectedSegmentIndex = SmartSegmentIndex;
                    break;

                case EnergyUsageTypes.SmartOnly:
                    ShowUsageOrReadings = UsageOrReadings.EnergyUsage;
                    PageTitle = "Usage";
                    // With only one kind of data there is nothing to switch between, so the
                    // segment options are cleared.
                    SegmentOptions = null;
                    break;
                case EnergyUsageTypes.LegacyOnly:
                    ShowUsageOrReadings = UsageOrReadings.MeterReadings;
                    PageTitle = "Meter Readings";
                    SegmentOptions = null;
                    break;
                default:
                    // Any EnergyUsage value other than the three handled ones throws here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("Usage_ViewPage");
            // The fullscreen callback is copied to the usage page model on every appearance, so a
            // callback assigned after construction still reaches it.
            _usagePageModel.OnViewFullscreen = OnViewFullscreen;
            _usagePageModel.CheckSmartNotificationAppearing();
            if (_accountsService.EnergyUsage == EnergyUsageTypes.Both && ShowEnergyType != ServiceType.All)
            {
                var account = _accountsService.SelectedSite.Accounts.FirstOrDefault(a => a.Smart == SmartStatus.Projected);
                // If the requested ShowEnergyType is the service of the Projected account, the
                // readings segment (index 1) is chosen, otherwise the smart segment (0). For
                // example, if the Projected account's service equals ShowEnergyType, the index is
                // 1 and the setter sets MeterReadings.
                SelectedSegmentIndex = account.Service == ShowEnergyType ? 1 : 0;
            }
            else if (_accountsService.EnergyUsage == EnergyUsageTypes.SmartOnly && ShowEnergyType != ServiceType.All)
            {
                _usagePageModel.SetEnergyType();
            }

            // The segment and energy-type handling above runs on every appearance. Only the child
            // loads below are skipped once loaded.
            if (_hasLoaded)
            {
                return Task.CompletedTask;
            }

            _hasLoaded = true;
            // Observable.Start returns at once, so the task handed back below completes before
            // either child page model has finished loading. The async work is scheduled on the
            // main thread. A failed load is reported and clears the flag, so the next appearance tries
            // again.
            Observable.Start(async () =>
            {
                try
                {
                    switch (_accountsService.EnergyUsage)
                    {
                        case EnergyUsageTypes.Both:
                            var usageTask = _usagePageModel.OnViewAppearing();
                            var readingTask = _readingsPageModel.OnViewAppearing();
                            // Both child loads start before either is awaited, so they run at the
                            // same time. The segment chooser keeps control of ShowUsageOrReadings
                            // in this case.
                            await Task.WhenAll(usageTask, readingTask);
                            break;

                        case EnergyUsageTypes.SmartOnly:
                            await _usagePageModel.OnViewAppearing();
                            // Set only after the usage load has finished. If the load throws, this
                            // line is skipped and the error goes to the catch below.
                            ShowUsageOrReadings = UsageOrReadings.EnergyUsage;
                            break;

                        case EnergyUsageTypes.LegacyOnly:
                            await _readingsPageModel.OnViewAppearing();
                            ShowUsageOrReadings = UsageOrReadings.MeterReadings;
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch (Exception e)
                {
                    _errorReporter.TrackError(e);
                    _hasLoaded = false;
                }
            }, _schedulerProvider.MainThread);

            return Task.CompletedTask;
        }

        public Task OnViewDisappearing()
        {
            // Clears the requested energy type so it only affects the appearance it was set for.
            ShowEnergyType = ServiceType.All;
            // The children's disappearing work runs on the thread-pool scheduler, and this method
            // returns before it completes.
            Observable.Start(async () =>
            {
                switch (_accountsService.EnergyUsage)
                {
                    case EnergyUsageTypes.Both:
                        var usageTask = _usagePageModel.OnViewDisappearing();
                        var readingTask = _readingsPageModel.OnViewDisappearing();
                        await Task.WhenAll(usageTask, readingTask);
                        break;

                    case EnergyUsageTypes.SmartOnly:
                        await _usagePageModel.OnViewDisappearing();
                        break;

                    case EnergyUsageTypes.LegacyOnly:
                        await _readingsPageModel.OnViewDisappearing();
                        break;

                    default:
                        // Unlike the appearing path, there is no catch around this switch, so an
                        // unknown EnergyUsage is not passed to the error reporter.
                        throw new ArgumentOutOfRangeException();
                }
            }, _schedulerProvider.ThreadPool);
            
            return Task.CompletedTask;
        }

        private void OnPageSelection()
        {
            // Only the smart segment shows usage. Any other index shows meter readings.
            ShowUsageOrReadings = _selectedSegmentIndex == SmartSegmentIndex ? UsageOrReadings.EnergyUsage : UsageOrReadings.MeterReadings;
        }
    }
}
