/*
 * Drives the smart usage chart page. Usage from the cache is sorted into EnergyUsage, and the
 * smart accounts of the selected site decide whether gas, electricity or a choice of both is
 * offered. That choice and the segment index set ChartType and the cost shown for the latest
 * month. Logout and site-switch notifications empty the chart, and all three cache subscriptions
 * are observed on the main-thread scheduler. DisconnectCollections and ObserveCollections pause
 * and resume EnergyUsage notifications, so they are meant to be called as a pair.
 */
using CommonServiceLocator;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.SiteSelection;
using RenraZo.Mobile.TalveTro.Pages.UsageReadings;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Syncfusion.XForms.Buttons;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    /// <summary>
    /// Page model for the page whose Id is "UsageChartPage". [Reactive] and [ObservableAsProperty]
    /// members raise ReactiveUI change notifications through Fody weaving.
    /// </summary>
    public class UsageChartPageModel : ReactiveViewModel, IViewModel
    {
        private const string SmartMeterProblemsUrl = "https://energy-supplier.example/smart-meters/smart-meter-problems-and-solutions?utm_campaign=smartusage_energy_app&utm_medium=mobile_app&utm_source=energy_app&utm_content=smart_usage&WT.mc_id=mobile_app|energy_app|smartusage_energy_app|smart_usage";

        /// <summary>
        /// These three strings are both the segment labels and the values compared against
        /// SelectedChart, so changing one changes both uses.
        /// </summary>
        private const string Both = "Both";

        private const string Gas = "Gas";

        private const string Electricity = "Electricity";

        private ISchedulerProvider _schedulerProvider;

        private IUsageCache _usageCache;

        private readonly IAccountsService _accountsService;

        private readonly IAnalyticsTracker _analyticsTracker;

        private readonly IStateAwarePopups _stateAwarePopups;

        private readonly global::Xamarin.Essentials.Interfaces.IBrowser _browser;

        private readonly IServiceLocator _serviceLocator;

        /// <summary>
        /// Holds Both, Gas or Electricity once usage arrives for a site with smart accounts, and
        /// stays null before that.
        /// </summary>
        private string _selectedChart;

        private IDisposable _energyUsageUpdatesSuspension;

        private ObservableCollection<SfSegmentItem> _segmentOptions;

        public string ArrowIcon => "back_arrow_white";

        /// <summary>
        /// Set by the hosting page; Close does nothing while it is null.
        /// </summary>
        public Action OnCloseAction { get; set; }

        public ReactiveCommand<Unit, Unit> Close { get; }

        public ReactiveCommand<Unit, Unit> ViewFindOutMore { get; }

        public ReactiveCommand<Unit, Unit> CloseFindOutMore { get; }

        public ReactiveCommand<Unit, Unit> GoToGarrilix { get; }

        [Reactive]
        public bool IsLandscape { get; set; }

        public string Id => "UsageChartPage";

        [Reactive]
        public ChartType ChartType { get; set; }

        [Reactive]
        public bool ShowChart { get; set; }

        [Reactive]
        public double ZoomFactorLandscape { get; set; }

        [Reactive]
        public double ZoomFactor { get; set; }

        /// <summary>
        /// True only while SelectedChart equals Both, starting as false.
        /// </summary>
        [ObservableAsProperty]
        public bool ShowChartChoice { get; }

        public ObservableCollection<SfSegmentItem> SegmentOptions
        {
            get
            {
                return _segmentOptions;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _segmentOptions, value);
            }
        }

        [Reactive]
        public string ThisMonthsEnergyCost { get; set; }

        [Reactive]
        public string EnergyUsageDescription { get; set; }

        [Reactive]
        public string EnergyUsageServiceTypeIcon { get; set; }

        [Reactive]
        public bool ShowEnergyUsageServiceTypeIcon { get; set; }

        [Reactive]
        public bool ShowSmartHelp { get; set; }

        private int _selectedSegmentIndex;

        /// <summary>
        /// Segment order is Both, Gas, Electricity, so OnSegmentSelection reads index 0 as
        /// combined, 1 as gas and 2 as electricity.
        /// </summary>
        public int SelectedSegmentIndex
        {
            get
            {
                return _selectedSegmentIndex;
            }
            set
            {
                // The old value is kept so that OnSegmentSelection runs only on a real change;
                // setting the same index again leaves ChartType and the cost text untouched.
                int oldvalue = _selectedSegmentIndex;
                this.RaiseAndSetIfChanged(ref _selectedSegmentIndex, value);
                if (oldvalue != value)
                {
                    OnSegmentSelection();
                }
            }
        }

        [Reactive]
        public ObservableCollectionExtended<MonthlyUsageViewModel> EnergyUsage { get; set; }

        public string SelectedChart
        {
            get
            {
                return _selectedChart;
            }
            set
            {
                // ChartType and the cost are recomputed on every non-empty assignment, even when
                // the value is unchanged, because the code below does not depend on a change being
                // raised.
                this.RaiseAndSetIfChanged(ref _selectedChart, value);
                if (!string.IsNullOrEmpty(_selectedChart))
                {
                    if (_selectedChart.Equals(Both))
                    {
                        // With both fuels offered, the current segment decides; for example, index
                        // 2 gives Electricity, and any index other than 1 or 2 gives Combined.
                        ChartType = _selectedSegmentIndex switch
                        {
                            1 => ChartType.Gas,
                            2 => ChartType.Electricity,
                            _ => ChartType.Combined,
                        };
                    }
                    else if (_selectedChart.Equals(Electricity))
                    {
                        ChartType = ChartType.Electricity;
                    }
                    else if (_selectedChart.Equals(Gas))
                    {
                        ChartType = ChartType.Gas;
                    }

                    // The cost text depends on ChartType, so it is refreshed only after ChartType
                    // has been set.
                    UpdateThisMonthsEnergyCost();
                }
            }
        }

        /// <summary>
        /// Fills the heading text for the current ChartType from the last month in EnergyUsage.
        /// That month is the latest because OnUsageDataAvailable adds months ordered by year, then
        /// month.
        /// </summary>
        private void UpdateThisMonthsEnergyCost()
        {
            MonthlyUsageViewModel thisMonthsUsage = EnergyUsage?.LastOrDefault();
            thisMonthsUsage?.Usage?.OrderByDescending(r => r.ReadingDate);
            switch (ChartType)
            {
                // ChartType values other than the three listed leave all four properties as they
                // were.
                default:
                    break;
                case ChartType.Combined:
                    // With no months loaded, the null-conditional gives null, and null plus " "
                    // yields a single space instead of an exception.
                    ThisMonthsEnergyCost = thisMonthsUsage?.Consumption.FormattedSpend + " ";
                    EnergyUsageDescription = "Energy used so far this month";
                    // Combined hides the icon but leaves EnergyUsageServiceTypeIcon at its
                    // previous value.
                    ShowEnergyUsageServiceTypeIcon = false;
                    break;
                case ChartType.Electricity:
                    ThisMonthsEnergyCost = thisMonthsUsage?.Consumption.FormattedElectricitySpend + " ";
                    EnergyUsageDescription = "Energy used so far this month";
                    EnergyUsageServiceTypeIcon = "electricity_icon";
                    ShowEnergyUsageServiceTypeIcon = true;
                    break;
                case ChartType.Gas:
                    ThisMonthsEnergyCost = thisMonthsUsage?.Consumption.FormattedGasSpend + " ";
                    EnergyUsageDescription = "Energy used so far this month";
                    EnergyUsageServiceTypeIcon = "gas_icon";
                    ShowEnergyUsageServiceTypeIcon = true;
                    break;
            }
        }

        [SuppressMessage("ReSharper", "ArrangeThisQualifier", Justification = "Keeping all message subscriptions together")]
        public UsageChartPageModel(
            IUsageCache usageCache, ISchedulerProvider schedulerProvider, IAccountsService accountsService,
            ICacheController cacheController, IAnalyticsTracker analyticsTracker, IStateAwarePopups stateAwarePopups,
            global::Xamarin.Essentials.Interfaces.IBrowser browser, IServiceLocator serviceLocator = null)
        {
            EnergyUsage = new ObservableCollectionExtended<MonthlyUsageViewModel>();
            _schedulerProvider = schedulerProvider;
            _usageCache = usageCache;
            _accountsService = accountsService;
            _analyticsTracker = analyticsTracker;
            _stateAwarePopups = stateAwarePopups;
            _browser = browser;
            // Callers may pass a locator; otherwise the global CommonServiceLocator instance is
            // used, which SetEnergyType needs.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // Maps each SelectedChart change to whether it equals Both, publishing on the main
            // thread with false as the initial value.
            this.WhenAny(x => x.SelectedChart, x => Both.Equals(x.Value))
                .ToPropertyEx(this, x => x.ShowChartChoice, false, _schedulerProvider.MainThread);

            _segmentOptions = new ObservableCollection<SfSegmentItem>()
            {
                new SfSegmentItem
                {
                     Text = Both,
                },
                new SfSegmentItem()
                {
                    Text = Gas,
                },
                new SfSegmentItem()
                {
                    Text = Electricity
                },
            };

            EnergyUsage = new ObservableCollectionExtended<MonthlyUsageViewModel>();

            // Logout and site switch both empty the chart through Clear; observing on the main
            // thread keeps the collection and property changes there.
            cacheController
                .ResetUserDataNotifications
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(CacheEvents_OnLogout);

            cacheController
                .ResetSiteDataNotifications
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(CacheEvents_OnSwitchSite);

            // Each usage notification rebuilds the chart in OnUsageDataAvailable.
            _usageCache
                .UsageDataNotifications
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(OnUsageDataAvailable);

            // Smart help is hidden in landscape; in portrait it shows when the cache reports no
            // recent smart data. This is re-evaluated on each IsLandscape change, including the
            // initial value.
            this
                .WhenAnyValue(x => x.IsLandscape)
                .Subscribe(x =>
                {
                    ShowSmartHelp = !x && !_usageCache.SmartUsageHasReceivedRecentData;
                });

            Close = ReactiveCommand.Create(OnClose);

            ViewFindOutMore = ReactiveCommand.CreateFromTask(OnFindOutMore);

            CloseFindOutMore = ReactiveCommand.CreateFromTask(OnCloseFindOutMore);

            GoToGarrilix = ReactiveCommand.CreateFromTask(OnGoToGarrilix);
        }

        private void OnClose()
        {
            OnCloseAction?.Invoke();
        }
        
        /// <summary>
        /// The analytics event is recorded before the popup is pushed, so it is tracked even if the
        /// push fails.
        /// </summary>
        private async Task OnFindOutMore()
        {
            _analyticsTracker.TrackEvent("Usage_ZeroSmartWhyIsThis");

            await _stateAwarePopups.PushAsync("ZeroGraphDataPopup", true);
        }

        private async Task OnCloseFindOutMore()
        {
            await _stateAwarePopups.PopAsync();
        }

        /// <summary>
        /// Tracks the event, then opens SmartMeterProblemsUrl in the external browser rather than
        /// inside the app.
        /// </summary>
        private async Task OnGoToGarrilix()
        {
            _analyticsTracker.TrackEvent("Usage_ViewSmartProblemsAndSolutions");

            UriBuilder uriBuilder = new (SmartMeterProblemsUrl);
            await _browser.OpenAsync(uriBuilder.Uri, global::Xamarin.Essentials.BrowserLaunchMode.External);
        }

        private void CacheEvents_OnLogout(ResetUserData resetUserData)
        {
            Clear();
        }

        private void CacheEvents_OnSwitchSite(ResetSiteData resetSiteData)
        {
            Clear();
        }

        /// <summary>
        /// Empties EnergyUsage and hides the chart; ChartType, SelectedChart and the cost text keep
        /// their values until new data arrives.
        /// </summary>
        public void Clear()
        {
            EnergyUsage.Clear();
            ShowChart = false;
        }

        /// <summary>
        /// Acts only when both fuels are offered. It copies the fuel chosen on the
        /// UsageReadingsPageModel from the service locator into the segment index: Gas becomes 1,
        /// Electricity 2 and anything else 0.
        /// </summary>
        public void SetEnergyType()
        {
            if (SelectedChart == Both)
            {
                UsageReadingsPageModel usageReadings = _serviceLocator.GetInstance<UsageReadingsPageModel>();

                // Because this goes through SelectedSegmentIndex, OnSegmentSelection updates
                // ChartType and the cost whenever the index actually changes.
                SelectedSegmentIndex = usageReadings.ShowEnergyType == ServiceType.Gas ? 1 : usageReadings.ShowEnergyType == ServiceType.Electricity ? 2 : 0;
            }
        }

        /// <summary>
        /// Scales zoom inversely to the number of months, with landscape at twice the portrait
        /// value; for example, 25 months give 6.25 / 25 = 0.25 and 12.5 / 25 = 0.5.
        /// </summary>
        public void CalculateZoomFactors()
        {
            ZoomFactor = 6.25 / _usageCache.Usage.Items.Count();
            ZoomFactorLandscape = 12.5 / _usageCache.Usage.Items.Count();
        }

        /// <summary>
        /// Rebuilds the chart from the cache. It hides the chart when there is no data; otherwise
        /// it reloads EnergyUsage in date order, picks the chart choice from the site's smart
        /// accounts and shows the chart.
        /// </summary>
        private void OnUsageDataAvailable(UsageDataAvailable usageDataAvailable)
        {
            if (_usageCache.Usage == null || _usageCache.Usage.Items.Count() <= 0)
            {
                ShowChart = false;

                return;
            }

            // Within this file this is reached only after the check above has found at least one
            // month.
            CalculateZoomFactors();

            EnergyUsage.Clear();

            // Ordering by Year, then Month puts the current month last, which
            // UpdateThisMonthsEnergyCost relies on.
            EnergyUsage.Add(_usageCache.Usage.Items.OrderBy(r => r.Year).ThenBy(r => r.Month));

            // Only the smart accounts of the selected site decide which chart is offered;
            // with no site or no such accounts, SelectedChart keeps its previous value.
            IEnumerable<AccountViewModel> smartAccounts = _accountsService?.SelectedSite?.Accounts.Where(a => a.Smart == SmartStatus.Smart) ?? new List<AccountViewModel>();
            bool hasGas = smartAccounts.Any(a => a.Service == ServiceType.Gas);
            bool hasElectricity = smartAccounts.Any(a => a.Service == ServiceType.Electricity);

            if (hasGas && hasElectricity)
            {
                // Setting SelectedChart first derives ChartType from the current segment index.
                // SetEnergyType may then move the index to the fuel chosen on the readings page,
                // which overrides that derived ChartType.
                SelectedChart = Both;
                SetEnergyType();
            }
            else if (hasGas)
            {
                SelectedChart = Gas;
            }
            else if (hasElectricity)
            {
                SelectedChart = Electricity;
            }

            // Set here from the cache alone; the IsLandscape subscription sets it again whenever
            // orientation changes.
            ShowSmartHelp = !_usageCache.SmartUsageHasReceivedRecentData;
            ShowChart = true;
            
            // Tracked only when the chart is shown, not on the empty-data path.
            _analyticsTracker.TrackEvent("Usage_ViewSmartUsageChart");
        }

        /// <summary>
        /// Maps index 0 to Combined, 1 to Gas and any other value to Electricity, then refreshes
        /// the cost text.
        /// </summary>
        private void OnSegmentSelection()
        {
            ChartType = _selectedSegmentIndex switch
            {
                0 => ChartType.Combined,
                1 => ChartType.Gas,
                _ => ChartType.Electricity,
            };
            UpdateThisMonthsEnergyCost();
        }

        /// <summary>
        /// Disposes the suspension token on the main thread, resuming EnergyUsage notifications
        /// after DisconnectCollections; it does nothing if no token was taken.
        /// </summary>
        public void ObserveCollections()
        {
            _schedulerProvider.MainThread.Schedule(_ =>
            {
                _energyUsageUpdatesSuspension?.Dispose();
            });
        }

        /// <summary>
        /// Suspends EnergyUsage change notifications so that changes made until ObserveCollections
        /// runs are not raised one by one; ObserveCollections must dispose the returned token.
        /// </summary>
        public void DisconnectCollections()
        {
            _energyUsageUpdatesSuspension = EnergyUsage.SuspendNotifications();
        }
    }
}
