/*
 * Builds in code the row template for one alert in the page's summary list: a stack holding a
 * separator above a two-column grid with an icon and a message. Each style and converter comes
 * from FindSummaryResource by key. All bindings resolve against each row's own binding context.
 */
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        private object LoadSummaryAlertTemplate()
        {
            var rowLayout = new StackLayout
            {
                Style = (Style)FindSummaryResource("SummaryRowLayout")
            };

            var separator = new BoxView();
            // Binding to the whole item (".") and passing summariesRepeaterView as the parameter
            // gives the converter both the row and its list when it decides whether the separator
            // shows.
            separator.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding(
                    ".",
                    converter: (IValueConverter)FindSummaryResource("SeparatorVisibilityConverter"),
                    converterParameter: summariesRepeaterView));
            separator.Style = (Style)FindSummaryResource("SummarySeparator");
            rowLayout.Children.Add(separator);

            var grid = new Grid();
            AutomationProperties.SetIsInAccessibleTree(grid, false);
            grid.Style = (Style)FindSummaryResource("SummaryGridWithoutAction");
            // The icon gets a fixed 30-unit column and the message takes all remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var icon = new Image();
            Grid.SetRow(icon, 0);
            Grid.SetColumn(icon, 0);
            AutomationProperties.SetIsInAccessibleTree(icon, false);
            icon.Style = (Style)FindSummaryResource("SummaryIcon");
            icon.SetBinding(
                Image.SourceProperty,
                new Binding(
                    "Alert.AlertIcon",
                    converter: (IValueConverter)FindSummaryResource("notificationIconConverter")));
            grid.Children.Add(icon);

            var message = new Label();
            Grid.SetRow(message, 0);
            Grid.SetColumn(message, 1);
            message.Style = (Style)FindSummaryResource("SummaryTextLabel");
            message.SetBinding(Label.TextProperty, new Binding("Alert.Message"));
            // Text colour is derived from the same AlertIcon value as the icon but through a
            // different converter, so both follow one alert kind.
            message.SetBinding(
                Label.TextColorProperty,
                new Binding(
                    "Alert.AlertIcon",
                    converter: (IValueConverter)FindSummaryResource("notificationColourConverter")));
            grid.Children.Add(message);

            rowLayout.Children.Add(grid);
            return rowLayout;
        }

        private object FindSummaryResource(string key)
        {
            // The page's resources are checked first, so a page key shadows an application key
            // with the same name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            // A null here casts to a null Style or converter at the call sites.
            return null;
        }
    }
}
