/*
 * Builds the dashboard page and wires its controls to the view model. The constructor logs the
 * visit, loads the XAML and gives the page's Navigation to the navigation service taken from the
 * container. Each activation then binds view model values and commands to named controls, and
 * every binding is added to the activation's registration so it is released on deactivation. A
 * subscription to the ViewModel property keeps the Appearing event linked to the current model's
 * AppearingCommand, raises the services popup interaction and clears the payment plan flag.
 */
using Essential.Diagnostics;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Xamarin.Infrastructure.Services;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Collections.Generic;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel> 
    {
        public DashboardPage()
        {
            Log.Instance.Info("Dashboard page navigated to.", new Dictionary<string, object> { { "DataAccessSslIssuer", TalveTroConfig.Instance.DataAccessSslIssuer.ToString() } });

            InitializeComponent();

            // Navigation is the page's own stack, so the resolved service is pointed at this page
            // from construction on.
            TalveTro.Container.Resolve<INavigationService>().RootNavigation = Navigation;

            // The lambda runs again on each activation, creating fresh bindings each time.
            this.WhenActivated(disposableRegistration => 
            {
                this.OneWayBind(this.ViewModel, x => x.FirstName, x => x.FirstName.Text)
                    .DisposeWith(disposableRegistration);

                this.OneWayBind(ViewModel, vm => vm.AccountAlert , v => v.AlertControl.BindingContext).DisposeWith(disposableRegistration);
                this.BindCommand(ViewModel, vm => vm.AccountAlert.SeeMoreCommand, v => v.AlertControl.SeeMoreTapGestureRecogniser).DisposeWith(disposableRegistration);

                this.OneWayBind(ViewModel, vm => vm.ElectricTariff, v => v.ElectricTariffSummaryView.Model.BindingContext).DisposeWith(disposableRegistration);
                this.BindCommand(ViewModel, vm => vm.ElectricTariff.ViewDetailsCommand, v => v.ElectricTariffSummaryView.Model.ViewDetailsGesture).DisposeWith(disposableRegistration);

                this.OneWayBind(ViewModel, vm => vm.GasTariff, v => v.GasTariffSummaryView.Model.BindingContext).DisposeWith(disposableRegistration);
                this.BindCommand(ViewModel, vm => vm.GasTariff.ViewDetailsCommand, v => v.GasTariffSummaryView.Model.ViewDetailsGesture).DisposeWith(disposableRegistration);

                // The null-conditional makes a null AccountAlert push null to the icon source,
                // clearing it instead of throwing.
                this.WhenAnyValue(x => x.ViewModel.AccountAlert)
                    .Select(x => x?.AlertIcon)
                    .BindTo(this, y => y.AlertControl.Model.AlertIconSet.Source)
                    .DisposeWith(disposableRegistration);

                // Same null handling as the icon: no alert gives a null message text.
                this.WhenAnyValue(x => x.ViewModel.AccountAlert)
                   .Select(x => x?.Message)
                   .BindTo(this, y => y.AlertControl.Model.Message.Text)
                   .DisposeWith(disposableRegistration);

                this.OneWayBind(ViewModel, vm => vm.IsBusy, v => v.IsBusyIndicator.IsVisible).DisposeWith(disposableRegistration);
                // WhenAnyObservable moves to the new model's observable when ViewModel changes,
                // and each value it emits sets the electric summary's visibility.
                this.WhenAnyObservable(x => x.ViewModel.NavigatingToTariffDetail).BindTo(this, x => x.ElectricTariffSummaryView.IsVisible).DisposeWith(disposableRegistration);
                // One LoadConsecutiveStep value drives two visibilities and a label text.
                this.OneWayBind(ViewModel, vm => vm.LoadConsecutiveStep, v => v.LoadConsecutiveSteps.IsVisible).DisposeWith(disposableRegistration);
                this.OneWayBind(ViewModel, vm => vm.LoadConsecutiveStep, v => v.LoadConsecutiveStepsLabel.IsVisible).DisposeWith(disposableRegistration);
                this.OneWayBind(ViewModel, vm => vm.LoadConsecutiveStep, v => v.LoadMeterStepText.Text).DisposeWith(disposableRegistration);
                this.OneWayBind(ViewModel, vm => vm.LoadingError, v => v.GroupErrorLayout.IsVisible).DisposeWith(disposableRegistration);
                this.OneWayBind(ViewModel, vm => vm.LoadingErrorMessage, v => v.ErrorLabel.Text).DisposeWith(disposableRegistration);

                // The refresh command is bound only on Android, so on other platforms this code
                // gives the refresh control no command.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    this.BindCommand(ViewModel, vm => vm.RefreshCommand, v => v.GarrilixRefreshControl.RefreshCommand).DisposeWith(disposableRegistration);
                }

                // A SerialDisposable holds one subscription at a time, and giving it a new one
                // disposes the old one, so a replaced model's AppearingCommand stops firing.
                var appearingSubscription = new SerialDisposable().DisposeWith(disposableRegistration);

                this.WhenAnyValue(x => x.ViewModel).Subscribe(dashboardModel =>
                {
                    if (dashboardModel is null)
                    {
                        // Setting null disposes the current Appearing subscription.
                        appearingSubscription.Disposable = null;
                        return;
                    }

                    dashboardModel.ShowServicesPopup = true;
                    appearingSubscription.Disposable = this.Events().Appearing.InvokeCommand(dashboardModel.AppearingCommand);
                       
                    if (dashboardModel.ShowServicesPopup)
                    {
                        // Subscribe is needed because Handle's interaction does not run until the
                        // returned observable is subscribed.
                        TalveTro.ShowServicesPopup.Handle(Unit.Default).Subscribe();
                        dashboardModel.ShowServicesPopup = false;
                    }
                    
                    // The payment plan flag is set back to false each time a non-null model
                    // arrives.
                    if (dashboardModel.PaymentPlanPopupHasBeenDisplayedTo)
                    {
                        dashboardModel.PaymentPlanPopupHasBeenDisplayedTo = false;
                    }

                }).DisposeWith(disposableRegistration);

            }); // WhenActivated
        } // ctor
    }
}
