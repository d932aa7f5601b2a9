/*
 * Shows or hides the dashboard's electricity and gas icons from the view model's tariff flags, and
 * updates them whenever the tariff action or rates card changes while the page is active.
 */
namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    using System;
    using System.Reactive.Linq;
    using TalveTro.Framework;
    using ReactiveUI;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        public DashboardPage()
        {
            this.SetupBindings();
        }

        private void SetupBindings()
        {
            this.WhenActivated(disposables =>
            {
                // This check runs once per activation, so a view model assigned after activation
                // gets no subscription until the page is activated again.
                if (this.ViewModel != null)
                {
                    // Emits the current pair at once and again on each change, so the icons are
                    // set as soon as the page activates.
                    this.WhenAnyValue(v => v.ViewModel.TariffAction, v => v.ViewModel.RatesCard, (tariff, ratesCard) => new { Tariff = tariff, IsRatesCardActive = ratesCard.IsActive })
                        .Do(model =>
                        {
                            // A null tariff counts as no alert and no quote; for example,
                            // ElectricQuote true with an inactive rates card still hides the icon.
                            this.electricityIconContainer.IsVisible = ((model.Tariff?.ElectricAlert ?? false) || (model.Tariff?.ElectricQuote ?? false)) && model.IsRatesCardActive;
                            this.gasIconContainer.IsVisible = ((model.Tariff?.GasAlert ?? false) || (model.Tariff?.GasQuote ?? false)) && model.IsRatesCardActive;
                        })
                        .Subscribe()
                        .DisposeWith(disposables);
                }
            });
        }
    }
}
