/* Pages/Dashboard/DashboardPage.xaml.cs
 * Overview: This page is used to display the view to the user for the Dashboard page.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using RenraZo.Mobile.TalveTro.Classes;
using RenraZo.Mobile.TalveTro.Controls;
using RenraZo.Mobile.TalveTro.Converters;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Models.Api;
using RenraZo.Mobile.TalveTro.Pages.Barcode;
using RenraZo.Mobile.TalveTro.Pages.DirectDebits;
using RenraZo.Mobile.TalveTro.Pages.GarrilixBill;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Pages.TermsOfUse;
using RenraZo.Mobile.TalveTro.Services.Interface.Api;
using RenraZo.Mobile.TalveTro.Services.Interface.Dashboard;
using RenraZo.Mobile.TalveTro.Services.Interface.Shared;
using RenraZo.Mobile.TalveTro.Styles;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Pages.Home;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        /// <summary>
        /// Builds the dashboard view and ties it to DashboardPageModel. While the page is active,
        /// it binds the model's state to the templates of the awaiting-payment, loading, bill,
        /// no-bill and load-failed views, and to the summary repeater's items and the separator's
        /// visibility. It also provides a row template built in code for direct debit review
        /// summaries, which the summary repeater can use. That template and every other style
        /// lookup go through FindResource, which checks the page's own resources before the
        /// application's.
        /// </summary>
        public DashboardPage()
        {
            // This must run first because it creates the named views (loadDataView,
            // summariesRepeaterView and the rest) that the bindings and the row template refer to.
            InitializeComponent();

            // These bindings are made each time the page activates and are disposed through the
            // disposable when it deactivates, so they last only while the page is shown.
            this.WhenActivated(disposable =>
            {
                this.Bind(ViewModel, x => x.GarrilixBillPaymentTemplateVisible,
                            y => y.garrilixBillAwaitingPaymentView.Template).DisposeWith(disposable);

                this.Bind(ViewModel, x => x.LoadDataTemplateVisible,
                    y => y.loadDataView.Template).DisposeWith(disposable);

                this.Bind(ViewModel, x => x.DataTemplateVisible,
                    y => y.garrilixBillView.Template).DisposeWith(disposable);

                this.Bind(ViewModel, x => x.NoDataTemplateVisible,
                    y => y.noGarrilixBillView.Template).DisposeWith(disposable);

                this.Bind(ViewModel, x => x.LoadFailedTemplateVisible,
                    y => y.loadFailedView.Template).DisposeWith(disposable);

                this.Bind(ViewModel, x => x.SummaryData,
                    y => y.summariesRepeaterView.ItemsSource).DisposeWith(disposable);

                    this.Bind(ViewModel, x => x.SummarySeparatorVisibleInverseConverter,
                        y => y.separatorView.IsVisible).DisposeWith(disposable);
            });
        }

        /// <summary>
        /// Each read of this property returns a new DataTemplate, and the template calls
        /// CreateDirectDebitReviewActionView once per item, so every row gets its own set of
        /// controls.
        /// </summary>
        public DataTemplate DirectDebitReviewActionTemplate => new DataTemplate(CreateDirectDebitReviewActionView);

        // Row shown in the summaries list for a SummaryDirectDebitReviewAction
        private object CreateDirectDebitReviewActionView()
        {
            // The label is created early but is only placed in the grid's middle column further
            // down.
            var paymentsActionLabel = new Label { StyleId = "paymentsActionLabel" };

            var rowLayout = new StackLayout
            {
                Style = FindResource<Style>("SummaryRowLayout")
            };

            var separator = new BoxView();
            // Binding to "." hands the whole row item to SeparatorVisibilityConverter, with the
            // repeater as the parameter, so the converter can decide from the item and the list
            // whether this row shows a separator.
            separator.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(".",
                    converter: FindResource<IValueConverter>("SeparatorVisibilityConverter"),
                    converterParameter: summariesRepeaterView));
            separator.Style = FindResource<Style>("SummarySeparator");
            // The separator is added before the row button, so it sits above the row content in
            // the vertical layout.
            rowLayout.Children.Add(separator);

            var rowButton = new SfButton();
            // Screen readers read the alert message from the row button. The grid, icon, label and
            // View button below are kept out of the accessibility tree, so the row is announced
            // only once.
            rowButton.SetBinding(AutomationProperties.NameProperty, "Alert.Message");
            AutomationProperties.SetHelpText(rowButton, "Double Tap to open");
            rowButton.Style = FindResource<Style>("SummaryRowButton");
            // The whole row is the tap target; the View button is bound to the same command, so a tap
            // anywhere in the row runs ViewDirectDebitReview.
            rowButton.SetBinding(SfButton.CommandProperty, "ViewDirectDebitReview");

            var actionGrid = new Grid();
            AutomationProperties.SetIsInAccessibleTree(actionGrid, false);
            actionGrid.Style = FindResource<Style>("SummaryActionGrid");
            // The column widths are fixed at 30 for the icon, the remaining space (star) for the
            // message, and Auto for the View button.
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            actionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var icon = new Image();
            Grid.SetRow(icon, 0);
            Grid.SetColumn(icon, 0);
            AutomationProperties.SetIsInAccessibleTree(icon, false);
            icon.Style = FindResource<Style>("SummaryIcon");
            icon.HorizontalOptions = LayoutOptions.Start;
            // The same Alert.AlertIcon value sets both the icon image here and the label colour
            // below, through two different converters, so the icon and the text change together.
            icon.SetBinding(Image.SourceProperty, "Alert.AlertIcon",
                converter: FindResource<IValueConverter>("notificationIconConverter"));
            actionGrid.Children.Add(icon);

            Grid.SetRow(paymentsActionLabel, 0);
            Grid.SetColumn(paymentsActionLabel, 1);
            AutomationProperties.SetIsInAccessibleTree(paymentsActionLabel, false);
            paymentsActionLabel.Style = FindResource<Style>("SummaryTextLabel");
            paymentsActionLabel.SetBinding(Label.TextProperty, "Alert.Message");
            paymentsActionLabel.SetBinding(Label.TextColorProperty, "Alert.AlertIcon",
                converter: FindResource<IValueConverter>("notificationColourConverter"));
            actionGrid.Children.Add(paymentsActionLabel);

            var viewButton = new Button();
            Grid.SetRow(viewButton, 0);
            Grid.SetColumn(viewButton, 2);
            AutomationProperties.SetIsInAccessibleTree(viewButton, false);
            viewButton.Style = FindResource<Style>("SummarySecondaryButton");
            // The button gets a fixed width of 41, so the Auto column above is set by this button.
            viewButton.WidthRequest = 41;
            viewButton.Text = "View";
            viewButton.SetBinding(Button.CommandProperty, "ViewDirectDebitReview");
            actionGrid.Children.Add(viewButton);

            // Setting the grid as the button's content makes the whole row one tap target.
            rowButton.Content = actionGrid;
            rowLayout.Children.Add(rowButton);

            return rowLayout;
        }

        /// <summary>
        /// Looks up a resource by key, first in this page's Resources and then in
        /// Application.Current.Resources. The cast throws if the stored value is not a T. A key
        /// found in neither dictionary is not handled here.
        /// </summary>
        private T FindResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (T)value;
            }

            return (T)Application.Current.Resources[key];
        }
    }
}
