/*
 * Builds the item template for the dashboard's tariff list, where each item is a grid with a
 * one-unit separator row above a TariffSummary. FindResource looks up converters and colours on
 * the page first and falls back to the application.
 */
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        private DataTemplate CreateTariffTemplate()
        {
            // The factory runs each time an item view is created, so every item gets its own grid,
            // separator and summary.
            return new DataTemplate(() =>
            {
                var grid = new Grid { RowSpacing = 0 };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var separator = new BoxView();
                Grid.SetRow(separator, 0);
                // The "." path hands the whole item to SeparatorVisibilityConverter, with the
                // tariffRepeaterView element as parameter, so visibility is decided per item.
                separator.SetBinding(
                    VisualElement.IsVisibleProperty,
                    new Binding(
                        ".",
                        converter: (IValueConverter)this.FindResource("SeparatorVisibilityConverter"),
                        converterParameter: this.FindByName("tariffRepeaterView")));
                separator.Margin = new Thickness(18, 0, 18, 0);
                separator.HorizontalOptions = LayoutOptions.Fill;
                separator.HeightRequest = 1;
                separator.BackgroundColor = (Color)this.FindResource("SolidSeparatorColor");
                grid.Children.Add(separator);

                var summary = new TariffSummary { BackgroundColor = Color.Transparent };
                Grid.SetRow(summary, 1);
                grid.Children.Add(summary);

                return grid;
            });
        }

        private object FindResource(string key)
        {
            // A key defined on the page takes precedence over the application entry with the same
            // key.
            if (this.Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // If neither dictionary holds the key, this indexer throws rather than returning null.
            return Application.Current.Resources[key];
        }
    }
}
