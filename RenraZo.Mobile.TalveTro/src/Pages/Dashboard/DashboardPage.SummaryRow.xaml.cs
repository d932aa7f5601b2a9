/*
 * Builds in code the view for one summary row: a vertical stack with a separator line and a
 * two-column grid holding an alert icon and its message. All bindings resolve against each row's
 * binding context, so the template works for whatever item the row is given. Styles and converters
 * come through StaticResource, which checks the page's resources before the application's.
 */
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
  public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
  {
    private object LoadDataTemplate()
    {
      var summaryRow = new StackLayout
      {
        Style = (Style)StaticResource("SummaryRowLayout")
      };

      var separator = new BoxView
      {
        Style = (Style)StaticResource("SummarySeparator")
      };
      // Binds to the whole row item and passes summariesRepeaterView as the converter parameter,
      // so the converter sees both the item and the repeater when deciding visibility.
      separator.SetBinding(VisualElement.IsVisibleProperty,
                           new Binding(".",
                                       converter: (IValueConverter)StaticResource("SeparatorVisibilityConverter"),
                                       converterParameter: summariesRepeaterView));
      summaryRow.Children.Add(separator);

      // Column 0 is a fixed 30-unit strip for the icon and column 1 takes the rest; row 0 is 1
      // unit high, so the content sits in row 1.
      var summaryGrid = new Grid
      {
        Style = (Style)StaticResource("SummaryGridWithoutAction"),
        ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(30) }, new ColumnDefinition { Width = GridLength.Star } },
        RowDefinitions = { new RowDefinition { Height = new GridLength(1) }, new RowDefinition { Height = GridLength.Auto } }
      };
      AutomationProperties.SetIsInAccessibleTree(summaryGrid, false);

      var alertIcon = new Image
      {
        Style = (Style)StaticResource("SummaryIcon")
      };
      Grid.SetRow(alertIcon, 1);
      Grid.SetColumn(alertIcon, 0);
      AutomationProperties.SetIsInAccessibleTree(alertIcon, false);
      alertIcon.SetBinding(Image.SourceProperty,
                           new Binding("Alert.AlertIcon",
                                       converter: (IValueConverter)StaticResource("notificationIconConverter")));
      summaryGrid.Children.Add(alertIcon);

      var alertMessage = new Label
      {
        Style = (Style)StaticResource("SummaryTextLabel")
      };
      Grid.SetRow(alertMessage, 1);
      Grid.SetColumn(alertMessage, 1);
      alertMessage.SetBinding(Label.TextProperty, new Binding("Alert.Message"));
      // Reuses Alert.AlertIcon through a different converter, so the text colour follows the same
      // value as the icon.
      alertMessage.SetBinding(Label.TextColorProperty,
                              new Binding("Alert.AlertIcon",
                                          converter: (IValueConverter)StaticResource("notificationColourConverter")));
      summaryGrid.Children.Add(alertMessage);

      summaryRow.Children.Add(summaryGrid);
      return summaryRow;
    }

    /// <summary>
    /// Page-level keys win over application-level ones, and a key found in neither dictionary makes
    /// the indexer throw.
    /// </summary>
    private object StaticResource(string key) =>
      Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key];
  }
}
