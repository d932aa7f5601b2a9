/*
 * Binds the dashboard's summary list and load commands to its view model each time the page
 * activates, and builds in code a row template for payment alerts. On activation, summaries feed
 * the repeater view and load failures raise alerts. Unless a deeplink is being handled at launch,
 * fake activity is shown and a fresh summary load starts. The alert row stacks a separator above a
 * two-column grid whose icon and message bind to the item's Alert, and every style or converter is
 * resolved first from the page, then from the application.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Translation;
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

            // The block runs on each activation, and everything added to disposables is disposed
            // when the page deactivates.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(this.ViewModel, x => x.Summaries, x => x.summariesRepeaterView.ItemsSource)
                    .DisposeWith(disposables);

                // Each error from OnLoadSummary reaches SubscribeAlert, and the message
                // subscription made for that error is tied to this activation's disposables.
                this.ViewModel.OnLoadSummary.ThrownExceptions.SubscribeAlert(e => e.SubscribeMessage(MessageStrings.DashboardResource).DisposeWith(disposables));

                if (!this.ViewModel.IsHandleDeeplinkAtLaunch)
                {
                    this.ViewModel.LoadFakeActivity(true);
                    // Execute returns an observable that does not run until subscribed, so the
                    // empty Subscribe is what starts the load.
                    this.ViewModel.OnLoadSummary.Execute(SyncOption.SkipCache).Subscribe().DisposeWith(disposables);
                }

                // These subscriptions are added to the disposables, so each activation replaces
                // the handlers of the earlier ones.
                this.ViewModel.OnCloseEarn.Subscribe(e => this.OnActionClicked(e)).DisposeWith(disposables);
                this.ViewModel.OnCloseBurn.Subscribe(e => this.OnActionClicked(e)).DisposeWith(disposables);

                this.ViewModel.OnCloseSummaryDetail.Subscribe(this.OnTapOutSummaryDetail).DisposeWith(disposables);
            });
        }

        private DataTemplate CreateSummaryPaymentsAlertTemplate()
        {
            // Each item gets its own row, because the factory is called once for every item.
            return new DataTemplate(this.CreateSummaryPaymentsAlertRow);
        }

        private object CreateSummaryPaymentsAlertRow()
        {
            var row = new StackLayout
            {
                Style = (Style)this.FindTemplateResource("SummaryRowLayout")
            };

            var separator = new BoxView();
            // The binding passes the row item itself and the repeater view to the converter, so
            // visibility can depend on the item's place in the list.
            separator.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding(".", converter: (IValueConverter)this.FindTemplateResource("SeparatorVisibilityConverter"), converterParameter: this.summariesRepeaterView));
            separator.Style = (Style)this.FindTemplateResource("SummarySeparator");
            row.Children.Add(separator);

            var grid = new Grid();
            // The grid and icon are kept out of the accessibility tree, so screen readers reach
            // only the message label.
            AutomationProperties.SetIsInAccessibleTree(grid, false);
            grid.Style = (Style)this.FindTemplateResource("SummaryGridWithoutAction");
            // The icon column is a fixed 30 units wide, and the message takes the rest of the
            // width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var icon = new Image();
            Grid.SetRow(icon, 0);
            Grid.SetColumn(icon, 0);
            AutomationProperties.SetIsInAccessibleTree(icon, false);
            icon.Style = (Style)this.FindTemplateResource("SummaryIcon");
            icon.SetBinding(
                Image.SourceProperty,
                new Binding("Alert.AlertIcon", converter: (IValueConverter)this.FindTemplateResource("notificationIconConverter")));
            grid.Children.Add(icon);

            var message = new Label();
            Grid.SetRow(message, 0);
            Grid.SetColumn(message, 1);
            message.Style = (Style)this.FindTemplateResource("SummaryTextLabel");
            message.SetBinding(Label.TextProperty, new Binding("Alert.Message"));
            // Text colour comes from the same AlertIcon value as the icon, through a different
            // converter, so both change together.
            message.SetBinding(
                Label.TextColorProperty,
                new Binding("Alert.AlertIcon", converter: (IValueConverter)this.FindTemplateResource("notificationColourConverter")));
            grid.Children.Add(message);

            row.Children.Add(grid);
            return row;
        }

        private object FindTemplateResource(string key)
        {
            if (this.Resources != null && this.Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // The application dictionary is read with its indexer, so a key missing from both
            // dictionaries throws instead of returning null.
            return Application.Current.Resources[key];
        }
    }
}
