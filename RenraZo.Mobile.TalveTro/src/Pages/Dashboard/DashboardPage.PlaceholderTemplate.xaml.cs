/*
 * Builds a loading skeleton for one dashboard entry as a Grid with two equal star-width columns, a
 * 1-unit separator row and three 35-unit rows, for a total height of 106. Each of the three rows
 * holds two shimmering placeholder bars, one per column. Only the separator depends on outside
 * state: its visibility is bound to the binding context through a converter, and that converter is
 * handed a view from the enclosing DashboardPage, if one is found.
 */
namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
using Controls;
using System.Linq;
using Xamarin.Forms;

public partial class DashboardPage
    {
        private sealed partial class PlaceholderTemplate
        {
            /// <summary>
            /// Each call creates a new, independent view tree and returns the root Grid typed as
            /// object. The resource lookups below index Application.Current.Resources directly, so
            /// a missing key throws rather than falling back to a default.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Both spacings and the padding are zero, so the vertical layout comes only from
                // the row heights and each child's margin.
                var dot = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                    },
                    RowDefinitions =
                    {
                        new RowDefinition {Height = new GridLength(1)},
                        new RowDefinition {Height = new GridLength(35)},
                        new RowDefinition {Height = new GridLength(35)},
                        new RowDefinition {Height = new GridLength(35)},
                    },
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(0)
                };
                // The grid itself is hidden from accessibility services. Each inner BoxView is
                // hidden separately further down.
                AutomationProperties.SetIsInAccessibleTree(dot, false);

                // If parentValues holds no DashboardPage, page is null, and the converter
                // parameter below becomes null instead of throwing.
                var page = parentValues.OfType<DashboardPage>().FirstOrDefault();

                // The separator sits in the 1-unit row 0 and spans both columns. Its 18-unit side
                // margins inset it from the grid edges.
                var seperatorBox = new BoxView
                {
                    Margin = new Thickness(18, 0, 18, 0),
                    HorizontalOptions = LayoutOptions.Fill,
                    HeightRequest = 1,
                    BackgroundColor = (Color)Application.Current.Resources["SeparatorColor"],
                };
                Grid.SetRow(seperatorBox, 0);
                Grid.SetColumn(seperatorBox, 0);
                Grid.SetColumnSpan(seperatorBox, 2);
                // Path "." binds to the binding context itself. The separator is therefore shown
                // or hidden by the converter's verdict on the current item together with the
                // page's placeholder repeater view.
                seperatorBox.SetBinding(VisualElement.IsVisibleProperty, new Binding
                {
                    Path = ".",
                    Converter = (IValueConverter)Application.Current.Resources["SeparatorVisibilityConverter"],
                    ConverterParameter = page?.placeholderTariffSummaryRepeaterView,
                });
                dot.Children.Add(seperatorBox);

                // Row 1 uses taller 20-unit bars. With a top margin of 10 and a bottom margin of
                // 4, the bar takes 20 + 14 = 34 units, which fits within the 35-unit row.
                var row1Region0View = new ShimmerView()
                {
                    View = new BoxView
                    {
                        HeightRequest = 20,
                        BackgroundColor = (Color)Application.Current.Resources["PlaceholderColor"]
                    },
                    Margin = new Thickness(21, 10, 60, 4)
                };
                Grid.SetRow(row1Region0View, 1);
                Grid.SetColumn(row1Region0View, 0);
                // Shimmering is switched on when the view is built, so the animation runs as soon
                // as the placeholder is displayed. Every bar uses the same speed so they stay
                // visually uniform.
                row1Region0View.SetValue(ShimmerView.IsShimmeringProperty, true);
                row1Region0View.SetValue(ShimmerView.ShimmeringSpeedProperty, 130d);
                // Only the inner BoxView is removed from the accessible tree, not the ShimmerView
                // that wraps it.
                AutomationProperties.SetIsInAccessibleTree(row1Region0View.View, false);
                dot.Children.Add(row1Region0View);

                // The 140-unit left margin against a 16-unit right margin leaves a short bar
                // pushed to the right-hand side of column 1.
                var row1Region1View = new ShimmerView()
                {
                    View = new BoxView
                    {
                        HeightRequest = 20,
                        BackgroundColor = (Color)Application.Current.Resources["PlaceholderColor"]
                    },
                    Margin = new Thickness(140, 10, 16, 4)
                };
                Grid.SetRow(row1Region1View, 1);
                Grid.SetColumn(row1Region1View, 1);
                row1Region1View.SetValue(ShimmerView.IsShimmeringProperty, true);
                row1Region1View.SetValue(ShimmerView.ShimmeringSpeedProperty, 130d);
                AutomationProperties.SetIsInAccessibleTree(row1Region1View.View, false);
                dot.Children.Add(row1Region1View);

                // Rows 2 and 3 use 16-unit bars. Row 2 takes 16 + 8 + 4 = 28 units of its 35.
                var row2Region0View = new ShimmerView()
                {
                    View = new BoxView
                    {
                        HeightRequest = 16,
                        BackgroundColor = (Color)Application.Current.Resources["PlaceholderColor"]
                    },
                    Margin = new Thickness(21, 8, 60, 4)
                };
                Grid.SetRow(row2Region0View, 2);
                Grid.SetColumn(row2Region0View, 0);
                row2Region0View.SetValue(ShimmerView.IsShimmeringProperty, true);
                row2Region0View.SetValue(ShimmerView.ShimmeringSpeedProperty, 130d);
                AutomationProperties.SetIsInAccessibleTree(row2Region0View.View, false);
                dot.Children.Add(row2Region0View);

                // The 20-unit left margin makes this a wider bar than the one in row 1 of the same
                // column.
                var row2Region1View = new ShimmerView()
                {
                    View = new BoxView
                    {
                        HeightRequest = 16,
                        BackgroundColor = (Color)Application.Current.Resources["PlaceholderColor"]
                    },
                    Margin = new Thickness(20, 8, 16, 4)
                };
                Grid.SetRow(row2Region1View, 2);
                Grid.SetColumn(row2Region1View, 1);
                row2Region1View.SetValue(ShimmerView.IsShimmeringProperty, true);
                row2Region1View.SetValue(ShimmerView.ShimmeringSpeedProperty, 130d);
                AutomationProperties.SetIsInAccessibleTree(row2Region1View.View, false);
                dot.Children.Add(row2Region1View);

                // Row 3 takes 16 + 5 + 10 = 31 units. The larger bottom margin leaves space
                // beneath the last line.
                var row3Region0View = new ShimmerView()
                {
                    View = new BoxView
                    {
                        HeightRequest = 16,
                        BackgroundColor = (Color)Application.Current.Resources["PlaceholderColor"]
                    },
                    Margin = new Thickness(21, 5, 50, 10)
                };
                Grid.SetRow(row3Region0View, 3);
                Grid.SetColumn(row3Region0View, 0);
                row3Region0View.SetValue(ShimmerView.IsShimmeringProperty, true);
                row3Region0View.SetValue(ShimmerView.ShimmeringSpeedProperty, 130d);
                AutomationProperties.SetIsInAccessibleTree(row3Region0View.View, false);
                dot.Children.Add(row3Region0View);

                // The 60-unit left margin gives a medium-width bar, between the widths used in
                // rows 1 and 2 of column 1.
                var row3Region1View = new ShimmerView()
                {
                    View = new BoxView
                    {
                        HeightRequest = 16,
                        BackgroundColor = (Color)Application.Current.Resources["PlaceholderColor"]
                    },
                    Margin = new Thickness(60, 5, 16, 10)
                };
                Grid.SetRow(row3Region1View, 3);
                Grid.SetColumn(row3Region1View, 1);
                row3Region1View.SetValue(ShimmerView.IsShimmeringProperty, true);
                row3Region1View.SetValue(ShimmerView.ShimmeringSpeedProperty, 130d);
                AutomationProperties.SetIsInAccessibleTree(row3Region1View.View, false);
                dot.Children.Add(row3Region1View);
                // The grid now holds seven children: the separator plus six shimmer bars.
                return dot;
            }
        }
    }
}
