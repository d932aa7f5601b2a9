/*
 * Builds the dashboard's item templates in code and resolves the resources they use. One template
 * is a shimmering loading row: a one-pixel separator line above an icon-sized block and a
 * text-width block. The other wraps a new AccountBalance view in a transparent button whose
 * command comes from each item's binding context. Both templates read colours and a converter
 * through GetStaticResource, which checks the page's resources before the application's.
 */
using RenraZo.Mobile.TalveTro.Controls;
using RenraZo.Mobile.TalveTro.Converters;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ReactiveUI.XamForms;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        /// <summary>
        /// Returns a template for a 45-unit-high loading row, with a 35-unit icon column beside a
        /// star-width text column.
        /// </summary>
        private DataTemplate CreatePlaceholderSummaryTemplate()
        {
            // The factory runs once per item, so each row gets its own grid, shimmers and
            // placeholder boxes.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    HeightRequest = 45,
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                AutomationProperties.SetIsInAccessibleTree(grid, false);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Row 0 is one unit high and holds only the separator; the shimmers share the star
                // row below it.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var separator = new BoxView();
                Grid.SetRow(separator, 0);
                Grid.SetColumn(separator, 0);
                Grid.SetColumnSpan(separator, 2);
                // The "." path hands the whole item to the converter, together with the repeater
                // view as its parameter. The repeater is looked up by name each time a row is
                // built, not when the template is created.
                separator.SetBinding(
                    IsVisibleProperty,
                    new Binding(
                        ".",
                        converter: (IValueConverter)GetStaticResource("SeparatorVisibilityConverter"),
                        converterParameter: FindByName("placeholderSummariesRepeaterView")));
                // The 18-unit side margins inset the line from both edges across the spanned
                // columns.
                separator.Margin = new Thickness(18, 0, 18, 0);
                separator.HorizontalOptions = LayoutOptions.Fill;
                separator.HeightRequest = 1;
                separator.BackgroundColor = (Color)GetStaticResource("SeparatorColor");
                grid.Children.Add(separator);

                var iconShimmer = new ShimmerView();
                Grid.SetRow(iconShimmer, 1);
                Grid.SetColumn(iconShimmer, 0);
                iconShimmer.Margin = new Thickness(10, 14, 5, 10);
                // The icon block shimmers at speed 20 and the text block at 130, so the two are
                // set separately.
                iconShimmer.SetValue(ShimmerView.IsShimmeringProperty, true);
                iconShimmer.SetValue(ShimmerView.ShimmeringSpeedProperty, 20d);
                var iconPlaceholder = new BoxView
                {
                    BackgroundColor = (Color)GetStaticResource("PlaceholderColor")
                };
                AutomationProperties.SetIsInAccessibleTree(iconPlaceholder, false);
                // The shimmer effect is drawn over this plain block, which sets the placeholder's
                // shape and colour.
                iconShimmer.SetValue(ShimmerView.ViewProperty, iconPlaceholder);
                grid.Children.Add(iconShimmer);

                var textShimmer = new ShimmerView();
                Grid.SetRow(textShimmer, 1);
                Grid.SetColumn(textShimmer, 1);
                textShimmer.Margin = new Thickness(5, 20, 27, 14);
                textShimmer.SetValue(ShimmerView.IsShimmeringProperty, true);
                textShimmer.SetValue(ShimmerView.ShimmeringSpeedProperty, 130d);
                var textPlaceholder = new BoxView
                {
                    BackgroundColor = (Color)GetStaticResource("PlaceholderColor")
                };
                AutomationProperties.SetIsInAccessibleTree(textPlaceholder, false);
                textShimmer.SetValue(ShimmerView.ViewProperty, textPlaceholder);
                grid.Children.Add(textShimmer);

                return grid;
            });
        }

        /// <summary>
        /// Returns a template whose button is transparent, so only the AccountBalance content
        /// shows.
        /// </summary>
        private DataTemplate CreateAccountBalanceTemplate()
        {
            return new DataTemplate(() =>
            {
                var button = new CustomSfButton
                {
                    HorizontalOptions = LayoutOptions.Fill
                };
                button.SetValue(SfButton.BackgroundColorProperty, Color.Transparent);
                // The path is resolved on each item's binding context, so tapping a row runs that
                // item's ViewActionSheet.
                button.SetBinding(SfButton.CommandProperty, nameof(AccountBalanceViewModel.ViewActionSheet));
                AutomationProperties.SetIsInAccessibleTree(button, false);
                button.SetValue(SfButton.ContentProperty, new AccountBalance());
                return button;
            });
        }

        /// <summary>
        /// Checks the page's own resources first, so a page-level key overrides an application-wide
        /// key with the same name.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // Returns null when there is no current application.
            return Application.Current?.Resources[key];
        }
    }
}
