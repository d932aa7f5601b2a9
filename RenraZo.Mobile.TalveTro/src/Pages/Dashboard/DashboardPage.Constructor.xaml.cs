/*
 * Builds the dashboard page: it loads the XAML, installs the item templates for each list on the
 * page, and then binds the page to its model, resolving one from the service locator when none is
 * passed in.
 */
using System.Reactive.Disposables;
using CommonServiceLocator;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ReactiveUI;

using RenraZo.Mobile.TalveTro.Controls;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        #region Constructors
        #region DashboardPage()

        /// <summary>
        /// The base constructor receives the model exactly as passed, so it gets null when the
        /// caller omits it; the fallback is resolved only at the end.
        /// </summary>
        public DashboardPage(DashboardPageModel model = null)
            : base(model)
        {
            // This must run first, so that the named views and the page's Resources dictionary
            // exist before the lines below use them.
            this.InitializeComponent();

#pragma warning disable
            this.summariesRepeaterView.HeightRequest = this.summariesRepeaterView.Height;
#pragma warning restore

            // The rows' templates: the alert cards by their type, the account balances (AccountBalance
            // rows, which offer "Learn more", in place of the XAML's card), the placeholders, tariffs
            // and quick links.
            var alertRow = new DataTemplate(LoadSummaryAlertTemplate);
            // The five alert kinds share one template instance. The action variants are looked up
            // by key, and the indexer throws if a key is missing from the XAML.
            BindableLayout.SetItemTemplateSelector(summariesRepeaterView, new SummaryItemTemplateSelector
            {
                SummaryBillingTemplate = alertRow,
                SummaryMeterReadingTemplate = alertRow,
                SummaryPaymentsTemplate = alertRow,
                SummaryTariffTemplate = alertRow,
                SummaryDirectDebitReviewTemplate = alertRow,
                SummaryBillingActionTemplate = (DataTemplate)Resources["SummaryBillingActionTemplate"],
                SummaryMeterReadingActionTemplate = (DataTemplate)Resources["SummaryMeterReadingActionTemplate"],
                SummaryPaymentsActionTemplate = (DataTemplate)Resources["SummaryPaymentsActionTemplate"],
                SummaryTariffActionTemplate = (DataTemplate)Resources["SummaryTariffActionTemplate"],
                SummaryDirectDebitReviewActionTemplate = CreateDirectDebitReviewActionTemplate()
            });
            // This view takes its template through its own ItemTemplate property rather than
            // BindableLayout.
            accountBalancesView.ItemTemplate = CreateAccountBalanceTemplate();
            BindableLayout.SetItemTemplate(placeholderSummariesRepeaterView, CreatePlaceholderSummaryTemplate());
            BindableLayout.SetItemTemplate(tariffRepeaterView, CreateTariffTemplate());
            BindableLayout.SetItemTemplate(quicklinksRepeaterView, new DataTemplate(LoadDataTemplate));

            // Setting the context last means any lists bound through it are built after every
            // template above is installed.
            BindingContext = ViewModel = model ?? ServiceLocator.Current.GetInstance<DashboardPageModel>();
        }

        #endregion
        #endregion
    }
}
