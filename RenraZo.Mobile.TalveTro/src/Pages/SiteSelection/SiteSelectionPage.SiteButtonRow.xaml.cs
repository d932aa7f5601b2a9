/*
 * Builds, in code, the row shown for each site in the site selection list: a tappable button
 * holding the site's address and a chevron, with a thin separator line above it. LoadDataTemplate
 * creates a fresh set of views on every call. It resolves fonts, colours and the separator
 * converter through FindStaticResource. Each row binds to the site item it is given (FullAddress,
 * SiteId), while the tap command comes from the page's root layout, so a tap reaches the page
 * model's SiteSelected with the site's id.
 */
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.SiteSelection
{
    public partial class SiteSelectionPage : BaseView, IViewFor<SiteSelectionPageModel>
    {
        /// <summary>
        /// Looks in the page's own resources first and falls back to the application dictionary, so
        /// a page-level entry overrides an app-level entry with the same key.
        /// </summary>
        object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        object LoadDataTemplate()
        {
            // The address column takes the remaining width, and the chevron column gets a fixed 44
            // units.
            var grid = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0, 6),
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")},
                    new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("44") },
                }
            };

            var texts = new Label
            {
                FontFamily = (string)FindStaticResource("MediumFontFamily"),
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("15"),
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)FindStaticResource("BrownishGrey"),
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(20, 10, 10, 10),
            };
            texts.SetBinding(Label.TextProperty, "FullAddress");
            // The label and chevron are hidden from screen readers; the button below carries the
            // address as its accessible name, so the row is announced once.
            texts.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            texts.SetValue(Grid.ColumnProperty, 0);
            grid.Children.Add(texts);

            var accessory_image = new Image
            {
                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("chevron_icon"),
                WidthRequest = 14,
                HeightRequest = 14,
                HorizontalOptions = LayoutOptions.Center,
            };
            accessory_image.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            accessory_image.SetValue(Grid.ColumnProperty, 1);

            grid.Children.Add(accessory_image);
            var buton = new SfButton()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = (Color)FindStaticResource("White"),
                Content = grid
            };
            // The row's binding context is the site item, not the page model, so the command is
            // reached through root_layout's binding context; the item's SiteId becomes the
            // parameter.
            buton.SetBinding(SfButton.CommandProperty, new Binding { Source = root_layout, Path = "BindingContext.SiteSelected" });
            buton.SetBinding(SfButton.CommandParameterProperty, "SiteId");
            buton.SetBinding(Element.AutomationIdProperty, "SiteId");
            buton.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            buton.SetBinding(AutomationProperties.NameProperty, "FullAddress");

            var layout = new StackLayout
            {
                Spacing = 0,
            };

            var separatorVisibilitityConverter = (IValueConverter)FindStaticResource("SeparatorVisibilityConverter");

            var separator_row = new BoxView { Margin = new Thickness(20, 0, 20, 0), HeightRequest = 1, BackgroundColor = (Color)FindStaticResource("SeparatorColor") };
            // Path "." passes the whole item to the converter, with the repeater view as its
            // parameter, and the converter decides visibility from both.
            separator_row.SetBinding(IsVisibleProperty, new Binding { ConverterParameter = migrationInProgressSitesRepeaterView, Converter = separatorVisibilitityConverter, Path = "." });
            // Added before the button, so the separator sits above each row.
            layout.Children.Add(separator_row);
            layout.Children.Add(buton);

            return layout;
        }
    }
}
