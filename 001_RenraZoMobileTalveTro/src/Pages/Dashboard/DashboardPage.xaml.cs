using Autofac;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Infrastructure;
using RenraZo.Mobile.TalveTro.Interfaces.Common;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.ServiceLocation;
using RenraZo.Xamarin.Common.Abstractions.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamEffects;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    /// <summary>
    /// Dashboard Page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        /// <summary>
        /// The view model bindable property.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(
            nameof(ViewModel),
            typeof(DashboardPageModel),
            typeof(DashboardPage));

        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardPage"/> class.
        /// </summary>
        public DashboardPage()
        {
            InitializeComponent();

            // Bindings are created each time the page activates and disposed when it deactivates,
            // so no subscription keeps the view model or page alive afterwards.
            this.WhenActivated(disposables =>
            {
                // A WhenAnyValue chain emits only once every link is non-null, so each grid keeps
                // its XAML visibility until the view model and its balance summary exist. Each of
                // the four balance grids follows its own flag; the page never chooses between
                // them.
                this.WhenAnyValue(v => v.ViewModel.AccountBalanceSummaryViewModel.IsConventionalMeter)
                    .BindTo(this, v => v.GridBalanceConventional.IsVisible)
                    .DisposeWith(disposables);

                // WhenAnyObservable moves to the new ButtonClicked stream when the view model
                // changes. Each click records a PayMyBill page view, and Subscribe takes no
                // handler because that side effect is all that is needed.
                this.WhenAnyObservable(v => v.ViewModel.AccountBalanceSummaryViewModel.ButtonClicked)
                    .Do(u => Analytics.TrackPage(AnalyticsPageType.PayMyBill))
                    .Subscribe()
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.ViewModel.AccountBalanceSummaryViewModel.IsSmartMeter)
                    .BindTo(this, v => v.GridBalanceSmart.IsVisible)
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.ViewModel.AccountBalanceSummaryViewModel.IsConventionalMeterWithDirectDebit)
                    .BindTo(this, v => v.GridBalanceConventionalDirectDebit.IsVisible)
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.ViewModel.AccountBalanceSummaryViewModel.IsSmartMeterWithDirectDebit)
                    .BindTo(this, v => v.GridBalanceSmartDirectDebit.IsVisible)
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.ViewModel.ShowAccountBalancesError)
                    .BindTo(this, v => v.GridBalanceError.IsVisible)
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.ViewModel.ShowAccountBalancesPlaceHolder)
                    .BindTo(this, v => v.GridBalancePlaceholder.IsVisible)
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.ViewModel.PlaceholderAccountBalances)
                    .BindTo(this, v => v.ListPlaceHolderHeadings.ItemsSource)
                    .DisposeWith(disposables);

                // Bindings declared inside StackTariff in XAML resolve against the tariff summary.
                // Replacing the summary rebinds them.
                this.WhenAnyValue(v => v.ViewModel.TariffSummary)
                    .BindTo(this, v => v.StackTariff.BindingContext)
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.ViewModel.ShowTariff)
                    .BindTo(this, v => v.StackTariff.IsVisible)
                    .DisposeWith(disposables);

                // The command is bound again whenever TariffSummary is replaced, so the button
                // never runs the command of an old summary.
                this.WhenAnyValue(v => v.ViewModel.TariffSummary.ViewTariffDetails)
                    .BindTo(this, v => v.ButtonViewTariffDetails.Command)
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.ViewModel.TariffSummary.Tariffs)
                    .BindTo(this, v => v.ListTariffItems.ItemsSource)
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.ViewModel.ShowTariffPlaceHolder)
                    .BindTo(this, v => v.StackTariffPlaceHolder.IsVisible)
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.ViewModel.PlaceholderTariffSummaries)
                    .BindTo(this, v => v.ListPlaceHolderTariffSummaries.ItemsSource)
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.ViewModel.ShowTariffError)
                    .BindTo(this, v => v.StackTariffError.IsVisible)
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.ViewModel.ShowRateTheApp)
                    .BindTo(this, v => v.StackRateTheApp.IsVisible)
                    .DisposeWith(disposables);

                // Bindings inside StackRateTheApp resolve against this view model.
                this.WhenAnyValue(v => v.ViewModel.RateTheAppViewModel)
                    .BindTo(this, v => v.StackRateTheApp.BindingContext)
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.ViewModel.ShowQuicklinks)
                    .BindTo(this, v => v.StackQuicklinks.IsVisible)
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.ViewModel.Quicklinks)
                    .BindTo(this, v => v.ListQuicklinks.ItemsSource)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        public DashboardPageModel ViewModel
        {
            // A bindable property raises PropertyChanged, which the WhenAnyValue chains above
            // depend on.
            get => (DashboardPageModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // ReactiveUI sets the view model through this untyped member; a value of any other
            // type throws InvalidCastException.
            set => ViewModel = (DashboardPageModel)value;
        }
    }
}
