/*
 * Sets up the dashboard's account overview page. The list selection handler is wired once in the
 * constructor. Everything else is wired on each activation and tied to that activation's
 * disposable, so it ends on deactivation: view-model text and child view models are bound to
 * labels and containers, and alert, feature-status and permission streams are subscribed. Meter
 * reading alerts reach ShowAlertMessage both from a tapped list item and from an item's Alert
 * property changing. ShowAlertMessage always updates the alert label on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Akavache;
using DynamicData;
using DynamicData.Binding;
using TalveTro.Services;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ReactiveUI;
using ReactiveUI.XamForms;
using RenraZo.Customer.Info.Nswag.Client.V4;
using Splat;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Maintenance;
using RenraZo.Mobile.TalveTro.Pages.Services;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Pages.Shared.SingleCloseAlert;
using RenraZo.Mobile.TalveTro.Pages.Shared.TierInformation;
using RenraZo.Xamarin.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        public DashboardPage()
        {
            InitializeComponent();

            Header.RegisterBackButton();

            // Attached in the constructor rather than inside WhenActivated, so no activation
            // disposable detaches it; it stays for the page's lifetime.
            SummariesListView.ItemSelected += OnSummaryItemTapped;

            this.WhenActivated(disposable =>
            {
                // A fresh recognizer is added on every activation, and the Disposable.Create below
                // removes it on deactivation, so repeated activations do not stack recognizers on
                // the indicator.
                var indicatorTap = new TapGestureRecognizer();
                BalancesIndicatorGesture.GestureRecognizers.Add(indicatorTap);
                var indicatorDisposable = new CompositeDisposable(Disposable.Create(() => BalancesIndicatorGesture.GestureRecognizers.Remove(indicatorTap))).DisposeWith(disposable);

                // itemDisposables is nested inside localDisposables, which is itself disposed with
                // the activation, so per-item alert subscriptions cannot outlive the page
                // activation.
                CompositeDisposable localDisposables = new CompositeDisposable().DisposeWith(disposable);
                var itemDisposables = new CompositeDisposable().DisposeWith(localDisposables);

                // Either flag true disables the items. For example, an error of false with no
                // results true gives true and calls DisableAllItems. WhenAnyValue emits the
                // current values on subscribe, so the initial state is applied immediately.
                ViewModel.WhenAnyValue(x => x.ShowProblemLoadingDataError, y => y.ShowNoResultsFoundMessage, (x, y) => x || y)
                    .Subscribe(x =>
                    {
                        if (x)
                        {
                            DisableAllItems();
                        }
                        else
                        {
                            EnableAllItems();
                        }
                    })
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.AccountType, v => v.AccountTypeLabel.Text).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.FullAddress, v => v.AddressLabel.Text).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.CollectionDateSummaryPreviewViewModel, v => v.CollectionViewContainer.BindingContext).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.AmountOutstandingSummaryPreviewViewModel, v => v.AmountOutstandingViewContainer.BindingContext).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.LastPaymentSummaryPreviewViewModel, v => v.LastPaymentViewContainer.BindingContext).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.MyUsageSummaryPreviewViewModel, v => v.MyUsageViewContainer.BindingContext).DisposeWith(disposable);

                ViewModel.MeterReadingSummaryPreviewViewModel.WhenAnyValue(x => x.Items)
                    .Subscribe(summaryItems =>
                    {
                        // Clearing disposes the subscriptions made for the previous item set
                        // before the new items are subscribed, so replaced items no longer raise
                        // alerts.
                        itemDisposables.Clear();
                        foreach (var item in summaryItems)
                        {
                            // Null alerts are skipped. An item whose Alert is already set when
                            // subscribed shows its message straight away, because WhenAnyValue
                            // emits the current value first.
                            item.WhenAnyValue(x => x.Alert)
                                .Where(x => x != null)
                                .Select(x => x.Message)
                                .Subscribe(x =>
                                {
                                    ShowAlertMessage(x);
                                })
                                .DisposeWith(itemDisposables);
                        }
                    })
                    .DisposeWith(localDisposables);

                this.Bind(ViewModel.MeterReadingSummaryPreviewViewModel, vm => vm.Items, v => v.SummariesListView.ItemsSource).DisposeWith(disposable);

                // Both feature statuses emit their current value on subscribe, so UpdateUi runs at
                // least twice per activation, and again on any later change to either status.
                ViewModel.FeatureStatuses.WhenAnyValue(x => x.GasFeatureStatus)
                    .Subscribe(x =>
                    {
                        UpdateUi();
                    })
                    .DisposeWith(disposable);

                ViewModel.FeatureStatuses.WhenAnyValue(x => x.ElectricityFeatureStatus)
                    .Subscribe(x =>
                    {
                        UpdateUi();
                    })
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.QuickActions, v => v.QuickActionsView.QuickActions)
                    .DisposeWith(disposable);

                // Each time CanReadElectricityMeter becomes false, the storage permission status
                // is queried. DisableSubmitMeter is called once that check completes, and the
                // returned status is not inspected.
                this.WhenAnyValue(x => x.ViewModel.MeterReadingSummaryPreviewViewModel.CanReadElectricityMeter)
                    .Where(x => x == false)
                    .SelectMany(x => CheckMeterReadingEnablePermissionForAndroid())
                    .Subscribe(result =>
                    {
                        ViewModel.DisableSubmitMeter();
                    })
                    .DisposeWith(disposable);

                // The tap arrives as an event, and Show is marshalled to the main thread. This
                // subscription is disposed together with the recognizer's removal.
                Observable.FromEventPattern<TappedEventArgs>(indicatorTap, nameof(indicatorTap.Tapped))
                    .Subscribe(_ =>
                    {
                        Dispatcher.BeginInvokeOnMainThread(() =>
                        {
                            TierInformation.Show();
                        });
                    })
                    .DisposeWith(indicatorDisposable);

                // Reassigned on every activation, so closing always hides this page's
                // TierInformation view.
                TierInformation.ViewModel.CloseAction = () =>
                {
                    TierInformation.Hide();
                };

                // FirstAsync takes only the first non-null indicator view model. If the view model
                // is replaced later, taps still invoke the BaseAction captured from the first one.
                this.WhenAnyValue(x => x.ViewModel.CustomerVulnerabilityIndicatorViewModel)
                    .Where(x => x != null)
                    .FirstAsync()
                    .Select(x => x.BaseAction)
                    .Subscribe(x =>
                    {
                        Observable.FromEventPattern<TappedEventArgs>(TapGestureRecognizer, nameof(TapGestureRecognizer.Tapped))
                            .Subscribe(_ =>
                            {
                                x.Invoke();
                            })
                            .DisposeWith(indicatorDisposable);
                    });
            });
        }

        // Check Meter Reading Enable/Disable permission for Android

        private IObservable<PermissionStatus> CheckMeterReadingEnablePermissionForAndroid()
        {
            // Wraps the storage permission check task as an observable that yields a single status
            // and completes.
            return CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage).ToObservable();
        }

        private void OnSummaryItemTapped(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // Matching is by the runtime type's simple name as a string. A subclass of
                // SummaryMeterReadingAction has a different name and falls through without showing
                // an alert.
                var item = e.SelectedItem.GetType().Name;

                if (item == "SummaryMeterReadingAction")
                {
                    var MeterReadingSummary = e.SelectedItem as SummaryMeterReadingAction;
                    // A selected SummaryMeterReadingAction whose Alert is null shows nothing.
                    if (MeterReadingSummary.Alert != null)
                    {
                        ShowAlertMessage(MeterReadingSummary.Alert.Message);
                    }
                }
            }
        }

        private void ShowAlertMessage(string AlertMessage)
        {
            // Callers include reactive subscriptions that may run off the UI thread, so the label
            // and layout are updated through the dispatcher.
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                AlertMessageLabel.Text = $"{AlertMessage}";

                AlertMessageLayout.IsVisible = true;
            });
        }

        /// <summary>
        /// Builds a cell per list item that shows the item's Alert icon and message and binds the
        /// button to the item's SubmitMeterReading command.
        /// </summary>
        private static DataTemplate CreateMeterReadingSummaryTemplate()
        {
            return new DataTemplate(() =>
            {
                var alertIconLabel = new Label();
                alertIconLabel.SetBinding(Label.TextProperty, "Alert.AlertIcon");

                var alertMessageLabel = new Label();
                alertMessageLabel.SetBinding(Label.TextProperty, "Alert.Message");

                var submitButton = new Button();
                submitButton.SetBinding(Button.CommandProperty, nameof(SummaryMeterReadingAction.SubmitMeterReading));

                var content = new StackLayout
                {
                    Children = { alertIconLabel, alertMessageLabel, submitButton }
                };
                // The "." path binds the layout's context to the cell's own context, which is the
                // list item, so the Alert.* paths and the command resolve against that item.
                content.SetBinding(BindableObject.BindingContextProperty, ".");

                return new ViewCell { View = content };
            });
        }
    }
}
