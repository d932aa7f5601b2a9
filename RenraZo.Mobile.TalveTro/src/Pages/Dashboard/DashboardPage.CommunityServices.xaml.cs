/*
 * Code-behind for the dashboard page that turns view-model data and feature flags into tap
 * handlers, tile visibility and label text. Everything is wired inside one WhenActivated block, so
 * subscriptions live only while the page is active and are rebuilt on the next activation, with
 * flags read again at that moment. Community service tiles are rewired each time CirclesCoverage
 * changes: a SerialDisposable drops the previous round's tap subscriptions before new ones are
 * added. Changes to AccountTileData and SummaryTariff redraw the balance tile and tariff labels
 * through InitializeBalanceTile and InitializeSummaryTariff, and every non-null coverage update
 * also sends an analytics page view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;
using RenraZo.Mobile.TalveTro.Framework.Controls;
using Xamarin.Forms.Xaml;
using RenraZo.Mobile.TalveTro.Framework.Infrastructure;
using RenraZo.Mobile.TalveTro.Framework.Analytics;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Analytics;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseView
    {
        public DashboardPage()
        {
            // Creates the named XAML elements that the bindings and subscriptions set up in
            // InitializeActions refer to, so it has to come first.
            InitializeComponent();
            InitializeActions();
        }
        
        void InitializeActions()
        {
            // Each subscription below is added to d, so all of them are disposed when the page
            // deactivates and none pile up across activations.
            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.CardHeight, v => v.PanCardView.CardHeight).DisposeWith(d);

                #region Navigation
                // Balance tap handling depends on the account count: zero accounts does nothing,
                // exactly one opens that account's balance, and two or more open the selector page
                // with DashboardPage as the source.
                this.WhenAnyValue(x => x.BalanceButton.TransientTapGestures).Subscribe(model =>
                {
                    if (ViewModel.FetchAccounts.Any() == false)
                    {
                        
                    }
                    else
                    {
                        if (ViewModel.FetchAccounts.Count() == 1)
                        {
                            ViewModel.NavigateToBalanceCommand.Execute(ViewModel.FetchAccounts.FirstOrDefault());
                        }
                        else
                        {
                            ViewModel.CommandNavigateToSelectorPage.Execute(PageId.DashboardPage);
                        }
                    }
                }).DisposeWith(d);

                this.WhenAnyValue(x => x.CommsavingsPackageGridWithTapGestureRecognizer.TransientTapGestures).Subscribe(model =>
                {
                    // The cache flag is written before navigating, so it is already set when the
                    // tariff flow starts.
                    ViewModel.CacheServiceInstance.Set("commsavingsPackage", true);
                    ViewModel.NavigateToTariffCommand.Execute(null);

                }).DisposeWith(d);

                #endregion

                #region Services
                // Only one reminder button is wired: when at least one gas account exists the gas
                // button is used and the electricity button gets no handler, otherwise only the
                // electricity button is wired. The count is read once per activation.
                if (this.Services().RemindeMyUsageService.GasAccountCount > 0)
                {
                   
                    this.WhenAnyValue(x => x.SetRemindersGasButton.TransientTapGestures).Subscribe(delegate
                    {
                        // The cast throws InvalidCastException at tap time if the service holds a
                        // reminder of another type.
                        var model = (GasAccountReminder)this.Services().RemindeMyUsageService.GasAccountReminder;
                        ViewModel.NavigateToGasRemindersFlow.Execute(model.AccountNumber);

                    }).DisposeWith(d);
                }
                else
                {
                    this.WhenAnyValue(x => x.SetRemindersElectricityButton.TransientTapGestures).Subscribe(delegate
                    {
                        var model = (ElectricityAccountReminder)this.Services().RemindeMyUsageService.ElectricityAccountReminder;
                        ViewModel.NavigateToElectricityRemindersFlow.Execute(model.AccountNumber);

                    }).DisposeWith(d);
                }


                // The business registration tile gets a tap handler only when this flag holds the
                // true string at activation time.
                if (this.Services().FeatureService.CheckFeatureFlagValue(FeatureLists.BusinessCustomerRegistration, bool.TrueString))
                {
                    this.WhenAnyValue(x => x.BusinessCustomerRegistrationWithTapGestureRecognizer.TransientTapGestures).Subscribe(delegate
                    {
                        ViewModel.NavigateToBusinessRegistrationPageCommand.Execute(null);
                    }).DisposeWith(d);

                }

                // Errors from the service-alert command go to the shared HandleApiError handler.
                this.WhenAnyValue(x => x.GetServiceAlertCommand.Errors).Subscribe(model => { HandleApiError(model); }).DisposeWith(d);
                // Runs whenever AlertGridVisibility changes and copies alert visibility from the
                // current coverage; with no coverage loaded, nothing is changed.
                this.WhenAnyValue(x => x.ViewModel.AlertGridVisibility).Subscribe(model =>
                {
                    if (ViewModel.CirclesCoverage != null)
                    {
                        ViewModel.AlertGridVisibility = ViewModel.CirclesCoverage.IsServiceAlertAvailable;
                        ViewModel.ServiceAlertVisibility = ViewModel.CirclesCoverage.ServiceAlerts.Alert != null;
                    }
                    // The message label is set only when an alert object exists, so a missing
                    // alert leaves the previous text in place.
                    if (ViewModel.CirclesCoverage != null && ViewModel.CirclesCoverage.ServiceAlerts.Alert != null)
                    {
                        ServiceAlertMessageLabel.Text = ViewModel.CirclesCoverage.ServiceAlerts.Alert.Message;
                    }
                }).DisposeWith(d);


                if (this.Services().FeatureService.CheckFeatureFlagValue(FeatureLists.CommunityButtons, bool.TrueString))
                {

                    this.WhenAnyValue(x => x.GetCirclesCoverageCommand.Errors).Subscribe(model => { HandleApiError(model); }).DisposeWith(d);
                    // Assigning a new Disposable to a SerialDisposable disposes the old one, so
                    // each coverage update removes the previous round's tile tap handlers before
                    // adding new ones.
                    var tapSubscriptions = new SerialDisposable().DisposeWith(d);
                    this.WhenAnyValue(x => x.ViewModel.CirclesCoverage).Subscribe(model =>
                       {
                           // A fresh CompositeDisposable per emission gathers this round's tile
                           // subscriptions so they can be dropped together.
                           var taps = new CompositeDisposable();
                           tapSubscriptions.Disposable = taps;
                           if (ViewModel.CirclesCoverage != null)
                           {
                               var services = ViewModel.CirclesCoverage.AccountServices;
                               // The flag value is a string. For example "True:timeout" lowercases
                               // to "true:timeout", starts with "true:" and marks a failure; a
                               // null value makes the comparison false.
                               var anyServiceErrorFlagValue= ViewModel.Services().FeatureService.CheckFeatureFlagValue(FeatureLists.CommunityButtonError);
                               var errorMessage = anyServiceErrorFlagValue.TrySubString(3);
                               this.Log().Info($"Got the error message {errorMessage}");
                               bool anyServiceFailed = anyServiceErrorFlagValue?.ToLower().StartsWith("true:") == true;
                               // With services null, services?.Count() is null and null < 4 is
                               // false, so only a non-null list under four items or a failure flag
                               // skips tile setup.
                               if (services?.Count() < 4 || anyServiceFailed)
                               {

                                   this.Log().Info($"Some values didn't come {anyServiceFailed} count is {services?.Count()}");

                               }
                               else
                               {

                                   try
                                   {
                                       // Both updates run first, and the tiles are wired only if
                                       // both report true; otherwise the tiles keep their previous
                                       // state.
                                       bool dashboardSummaryUpdated = ViewModel.UpdateSummaryTariff();
                                       bool dashboardThemeUpdated = ViewModel.UpdateDashboardTheme();

                                       if (dashboardSummaryUpdated && dashboardThemeUpdated)
                                       {
                                           this.ViewModel.BPAAccessInfo();

                                           // This assigns a static property, so the mapping
                                           // becomes visible to any other code that reads
                                           // BaseModel.
                                           BaseModel.CircleLevelAttributeMapping = ViewModel.CirclesCoverage.CircleLevelAttributeMapping;
                                           UpdateInventoryTempData();

                                           var dashboardTheme = this.ViewModel.OutagesAndMaintenancePopupData.Theme;
                                           OutagesAndMaintenancePopup.Source = dashboardTheme.IconUrl;

                                           // Array position decides which layout is shown or
                                           // hidden for the service at the same position in the
                                           // list.
                                           StackLayout[] stackLayouts = new StackLayout[] { RewardStackLayout, BPAStackLayout, OutagesAndMaintenaceStackLayout, StormCenterStackLayout };
                                           // Only the first four services are handled; a null list
                                           // makes the bound check false, so the loop does not
                                           // run.
                                           for (int i = 0; i < services?.Count && i < 4; i++)
                                           {
                                               var service = services[i];

                                               // ServiceId picks the tap handler, while visibility
                                               // at the end of the loop follows list position. For
                                               // example, if services[0] has ServiceId 3, the
                                               // outages tap is wired and RewardStackLayout is
                                               // shown or hidden by that service's IsAvailable.
                                               switch (service.ServiceId)
                                               {
                                                   case 1:

                                                       if (this.Services().FeatureService.CheckFeatureFlagValue(FeatureLists.NavigateDirectToRewardPageFromDashboard, bool.TrueString))
                                                       {
                                                           this.WhenAnyValue(x => x.RewardStackLayoutWithTapGestureRecognizer.TransientTapGestures).Subscribe(delegate
                                                           {
                                                               ViewModel.NavigateToRewards();
                                                           }).DisposeWith(taps);
                                                       }
                                                       else
                                                       {
                                                           // With the flag off, the tile still waits for a tap.
                                                           this.WhenAnyValue(x => x.RewardStackLayoutWithTapGestureRecognizer.TransientTapGestures).Subscribe(delegate
                                                           {
                                                               ViewModel.NavigateToRewards();
                                                           }).DisposeWith(taps);
                                                       }
                                                       break;

                                                   case 2:
                                                       this.WhenAnyValue(x => x.BPAStackLayoutWithTapGestureRecognizer.TransientTapGestures).Subscribe(delegate
                                                       {
                                                           ViewModel.NavigateToCommunityFlow(@"BPA_Readings");

                                                       }).DisposeWith(taps);
                                                       // The see-more text from the popup data replaces the
                                                       // BPA label only when this service carries a
                                                       // non-empty link.
                                                       if (service.SeeMoreLink.IsNotEmpty())
                                                           bpaUpdateOnline.Label = ViewModel.OutagesAndMaintenancePopupData.SeeMoreText;
                                                       break;

                                                   case 3:

                                                       this.WhenAnyValue(x => x.OutagesAndMaintenaceStackLayoutWithTapGestureRecognizer.TransientTapGestures).Subscribe(delegate
                                                       {
                                                           ViewModel.FetchOmnCategory();
                                                       }).DisposeWith(taps);

                                                       break;

                                                   case 4:
                                                       // Storm center availability is read when coverage
                                                       // arrives, not at tap time, so a later change only
                                                       // takes effect on the next coverage update.
                                                       if (ViewModel.StormCenterFeatureIsAvailable)
                                                           this.WhenAnyValue(x => x.StormCenterStackLayoutWithTapGestureRecognizer.TransientTapGestures).Subscribe(delegate
                                                           {
                                                               ViewModel.NavigateToStormCenterCommand.Execute(null);
                                                           }).DisposeWith(taps);
                                                       else
                                                           this.WhenAnyValue(x => x.StormCenterStackLayoutWithTapGestureRecognizer.TransientTapGestures).Subscribe(delegate
                                                           {
                                                               // When the feature is not yet available, a tap runs
                                                               // the access-key command and then the link command.
                                                               ViewModel.GetStormCenterAccessKeyCommand.Execute(null);
                                                               ViewModel.GetStormCenterLinkCommand.Execute(null);
                                                           }).DisposeWith(taps);
                                                       break;
                                               }

                                               // A null IsAvailable becomes false, which hides the
                                               // tile.
                                               stackLayouts[i].IsVisible = service.IsAvailable.GetValueOrDefault(); ;
                                           }

                                       }
                                   }
                                   catch (Exception ex)
                                   {

                                       // Exceptions are reported to Application Insights and
                                       // swallowed, so the fallback check, theme update and
                                       // analytics below still run.
                                       this.ViewModel.AppInsights().TrackException(ex);

                                   }
                               }

                               // The same short-list-or-failure test as above now hides the
                               // summary tariff once tile setup has been skipped.
                               if (services?.Count() < 4 || anyServiceFailed)
                               {

                                   this.Log().Info($"Some values didn't come {anyServiceFailed} count is {services?.Count()}");
                                   UpdateSummaryTariffNotAvailable();
                               }

                               // The theme update runs again on every non-null coverage, whatever
                               // happened above.
                               ViewModel.UpdateDashboardTheme();

                               // A page view is sent on every non-null coverage update, with the
                               // error text from the flag as its event list.
                               AnalyticsPageView pageView = ViewModel.CreatePageView();
                               pageView.customerType = this.Services().CacheService.GetCurrentRole();
                               pageView.EventList = errorMessage;

                               // The roles "admin" and "customer" are both reported as
                               // Residential; any other role is sent unchanged as the user type.
                               if (pageView.customerType.TrimEquals("admin") || pageView.customerType.TrimEquals("customer"))
                                   pageView.userType = "Residential";
                               else
                                   pageView.userType = pageView.customerType;
                               pageView.buildNumber = $"{ModelHelper.GetVersionNumber()}";
                               pageView.Track();
                           }

                       }).DisposeWith(d);
                }
                else
                {
                    // With community buttons off there is no null check, so a page view is sent
                    // for every coverage emission, including null, and the raw flag value becomes
                    // the event list.
                    this.WhenAnyValue(x => x.ViewModel.CirclesCoverage).Subscribe(model =>
                      {
                          AnalyticsPageView pageView = ViewModel.CreatePageView();
                          pageView.customerType = this.Services().CacheService.GetCurrentRole();
                          pageView.EventList = this.Services().FeatureService.CheckFeatureFlagValue(FeatureLists.CommunityButtonError);

                          if (pageView.customerType.TrimEquals("admin") || pageView.customerType.TrimEquals("customer"))
                              pageView.userType = "Residential";
                          else
                              pageView.userType = pageView.customerType;
                          pageView.buildNumber = $"{ModelHelper.GetVersionNumber()}";
                          pageView.Track();
                      }).DisposeWith(d);
                }


                #endregion




                // Redraws the balance tile each time the tile data changes, including at
                // activation.
                this.WhenAnyValue(x => x.ViewModel.AccountTileData).Subscribe(model =>
                {
                    InitializeBalanceTile();
                }).DisposeWith(d);

                // Redraws the tariff labels whenever SummaryTariff changes, including when
                // UpdateSummaryTariffNotAvailable reassigns it.
                this.WhenAnyValue(x => x.ViewModel.SummaryTariff).Subscribe(model =>
                {
                    InitializeSummaryTariff();
                }).DisposeWith(d);
            });
        }

        /// <summary>
        /// Hides every part of the summary tariff, clears the alert's message and icon, and then
        /// assigns the result back to SummaryTariff through With.
        /// </summary>
        void UpdateSummaryTariffNotAvailable()
        {
            this.Log().Info(@"UpdateSummaryTariffNotAvailable called");
            // Does nothing when there is no tariff, so the nested Link and Text members are only
            // used when a tariff exists.
            if (ViewModel.SummaryTariff == null) return;

            ViewModel.SummaryTariff.IsSummaryTariffAvailable = false;
            ViewModel.SummaryTariff.Link.IsVisible = false;
            ViewModel.SummaryTariff.Text.IsVisible = false;
            ViewModel.SummaryTariff.Link.Text.IsVisible = false;

            var alert = ViewModel.SummaryTariff.Alert.With(a => { a.Message = null; a.AlertIcon = null; });
            // SummaryTariff is set again here, not only changed in place; the subscription on that
            // property is what calls InitializeSummaryTariff.
            ViewModel.SummaryTariff = ViewModel.SummaryTariff.With(s => s.Alert = alert);
        }

        /// <summary>
        /// Fills the current-tariff and change-tariff labels from SummaryTariff, using the feature
        /// service for the text.
        /// </summary>
        void InitializeSummaryTariff()
        {
            this.Log().Info("Started Init SummaryTariff");
            if (ViewModel.SummaryTariff == null) return;

            // The tariff's own text is passed along with the flag key, and a missing Text object
            // passes null.
            CurrentTariff.Text = this.Services().FeatureService.CheckFeatureFlagValue(FeatureLists.CurrentTariffText2, ViewModel.SummaryTariff.Text?.Text);
            // A missing Text object hides the label instead of throwing.
            CurrentTariff.IsVisible = ViewModel.SummaryTariff.Text?.IsVisible ?? false;

            ChangeTariff.SetUnderline();
            ChangeTariff.TextColor = Constants.AppLinkColor;
            ChangeTariff.Text = this.Services().FeatureService.CheckFeatureFlagValue(FeatureLists.ChangeTariffText2, ViewModel.SummaryTariff.Link?.Text?.Text);
            // The change link is hidden when the Link object is missing, and for ChangeTariff.Text
            // a missing Link or link text passes null.
            ChangeTariff.IsVisible = ViewModel.SummaryTariff.Link?.IsVisible ?? false;

            this.Log().Info("Completed Init SummaryTariff");
        }


        /// <summary>
        /// Draws the balance tile from the first AccountTileData entry and the first fetched
        /// account. The background colour is set even when there is no tile data.
        /// </summary>
        void InitializeBalanceTile()
        {
            AccountTilesFrame.BackgroundColor = Constants.AppColor;
            if (ViewModel.AccountTileData != null)
            {
                // Only the first entry is read, so a non-null list has to contain at least one
                // item here.
                var balanceTileItem = ViewModel.AccountTileData[0];
                if (balanceTileItem != null)
                {
                    if (balanceTileItem.IsVisible == true)
                    {
                        this.Log().Info("Log For VVV Started:" + balanceTileItem);

                        // All four balance controls are hidden first, so each branch below shows
                        // only the ones it needs.
                        BalanceButton.IsVisible = false;
                        billDateLabel.IsVisible = false;
                        dueDateLabel.IsVisible = false;
                        noBillNote.IsVisible = false;

                        #region No Account found or IsselfServiceRegistered is false 
                        // Covers the case of no accounts, or a first account without self-service
                        // registration. Because of the short-circuit, FirstOrDefault() is only
                        // used when at least one account exists.
                        if (ViewModel.FetchAccounts.Any() == false || ViewModel.FetchAccounts.FirstOrDefault().IsSelfServiceRegistered == false)
                        {
                            this.Log().Info("Log For VVV 1:");

                            BalanceButton.TextColor = Constants.OvalButtonsTextColor;
                            noBillNote.IsVisible = true;
                            balanceAmount.Text = balanceTileItem.Text;
                            BalanceButton.IsVisible = true;
                            BalanceButton.Text = balanceTileItem.LastActivityText;


                            // For commercial customers whose first account is unregistered, the
                            // defaults just set are overridden: a one-unit border, teal text, and
                            // the no-bill note hidden with its text cleared.
                            if (ViewModel.EntityType == EntityType.Commercial && ViewModel.FetchAccounts.Any() == true)
                            {
                                this.Log().Info("Log For VVV 2:");
                                if (ViewModel.FetchAccounts.FirstOrDefault().IsSelfServiceRegistered == false)
                                {
                                    this.Log().Info("Log For VVV 3:");
                                    BalanceButton.BorderWidth = 1;
                                    BalanceButton.Text = balanceTileItem.LastActivityText;
                                    balanceAmount.Text = balanceTileItem.Text;
                                    BalanceButton.IsVisible = true;
                                    noBillNote.IsVisible = false;
                                    noBillNote.Text = null;
                                    BalanceButton.TextColor = Color.Teal;
                                }
                            }
                        }
                        #endregion 
                        else
                        {
                            this.Log().Info("Log For VVV 4:");
                            // A missing last bill makes summaryBill null, and then both dates come
                            // out null.
                            var summaryBill = ViewModel.FetchAccounts.FirstOrDefault().LastBillData?.SummaryOfBill;
                            // Items are matched by exactly these texts; a missing bill or item
                            // leaves the label empty.
                            var bill_date = summaryBill?.Items.FirstOrDefault(x => x.Text == @"DATE BILLED")?.Value;
                            var due_date = summaryBill?.Items.FirstOrDefault(x => x.Text == @"PAY BY DATE")?.Value;
                            billDateLabel.Text = bill_date;
                            billDateLabel.IsVisible = true;
                            dueDateLabel.Text = due_date;
                            dueDateLabel.IsVisible = true;
                            balanceAmount.Text = balanceTileItem.Text;
                        }
                    }

                    else
                    {
                        // When the tile is not visible, the no-bill note is shown only for some
                        // users, depending on the cached user info.
                        this.Log().Info("Log For VVV Start:" + balanceTileItem);

                        UserInfoResponse userInfo = ViewModel.CacheServiceInstance.Get<UserInfoResponse>(CacheKeys.UserInfo);

                        // This is true when the cached user info is missing or its
                        // ValidUserAndCustomer is not true. In that case the note is shown and the
                        // dates and amount are hidden.
                        bool validUserAndCustomer = userInfo?.ValidUserAndCustomer != true;

                        if (validUserAndCustomer == true)
                        {
                            this.Log().Info("Log For VVV 5:");
                            noBillNote.IsVisible = true;
                            billDateLabel.IsVisible = false;
                            dueDateLabel.IsVisible = false;
                            balanceAmount.IsVisible = false;
                        }
                    }
                }
            }
        }
    }

    public partial class DashboardPage : IViewFor<DashboardPageModel>
    {
        /// <summary>
        /// Keeping ViewModel in a BindableProperty lets Xamarin.Forms bindings and ReactiveUI see
        /// the same value.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create("ViewModel", typeof(DashboardPageModel), typeof(DashboardPage), null);

        public DashboardPageModel ViewModel
        {
            get { return (DashboardPageModel)GetValue(ViewModelProperty); }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // The non-generic IViewFor setter casts, so assigning any object other than a
            // DashboardPageModel throws InvalidCastException; null passes the cast.
            set { ViewModel = (DashboardPageModel)value; }
        }
    }
}
