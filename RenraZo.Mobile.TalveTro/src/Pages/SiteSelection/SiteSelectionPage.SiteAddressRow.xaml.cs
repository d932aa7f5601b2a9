/*
 * Builds in code the row template for a list of site addresses. Each row stacks a thin separator
 * line over a full-width white button. The button holds a two-column grid with the address text
 * and a chevron icon. Tapping a row runs the page model's SiteSelected command with the row's
 * SiteId. Resources are found through FindResource, which checks the page first and then the
 * application.
 */
using RenraZo.Mobile.TalveTro.Framework;
using ReactiveUI;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.SiteSelection
{
    public partial class SiteSelectionPage : BaseView, IViewFor<SiteSelectionPageModel>
    {
        #region Private Methods

        private object LoadDataTemplate()
        {
            var root = new StackLayout { Spacing = 0 };

            BoxView boxView = new BoxView
            {
                Margin = new Thickness(20, 0, 20, 0),
                HeightRequest = 1
            };
            // The "." path hands the whole row item to the converter, and the converter gets
            // migratedSitesRepeaterView as its parameter, so the converter alone decides when the
            // separator shows.
            boxView.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", converter: (IValueConverter)FindResource("SeparatorVisibilityConverter"), converterParameter: migratedSitesRepeaterView));
            boxView.BackgroundColor = (Color)FindResource("SeparatorColor");
            root.Children.Add(boxView);

            var button = new SfButton
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = (Color)FindResource("White")
            };

            Grid grid = new Grid
            {
                Padding = new Thickness(0, 6),
                ColumnSpacing = 0,
                RowSpacing = 0,
            };
            // A star column takes whatever width the fixed 44-unit chevron column leaves, so long
            // addresses wrap instead of pushing the icon off screen.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("44") });

            var address_label = new Label
            {
                Margin = new Thickness(20, 10, 10, 10),
                FontFamily = (string)FindResource("MediumFontFamily"),
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("15"),
                FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"),
                TextColor = (Color)FindResource("BrownishGrey"),
                LineBreakMode = LineBreakMode.WordWrap,
            };
            // The label and icon are hidden from screen readers because the button itself
            // announces FullAddress, which avoids reading the address twice.
            AutomationProperties.SetIsInAccessibleTree(address_label, false);
            address_label.SetBinding(Label.TextProperty, new Binding("FullAddress"));
            address_label.SetValue(Grid.ColumnProperty, 0);
            grid.Children.Add(address_label);

            Image nextImage = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("chevron_icon"),
                WidthRequest = 14,
                HeightRequest = 14
            };
            Grid.SetColumn(nextImage, 1);
            AutomationProperties.SetIsInAccessibleTree(nextImage, false);
            grid.Children.Add(nextImage);

            button.Content = grid;
            // The row's BindingContext is the site item, so the command is reached through
            // root_layout's BindingContext, the page model.
            button.SetBinding(SfButton.CommandProperty, new Binding("BindingContext.SiteSelected", source: root_layout));
            button.SetBinding(SfButton.CommandParameterProperty, new Binding("SiteId"));
            button.SetBinding(Element.AutomationIdProperty, new Binding("SiteId"));
            AutomationProperties.SetIsInAccessibleTree(button, true);
            button.SetBinding(AutomationProperties.NameProperty, new Binding("FullAddress"));

            root.Children.Add(button);

            return root;
        }

        /// <summary>
        /// A key missing from both dictionaries makes the application indexer throw, and the
        /// callers' casts throw if a value has the wrong type.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }

        #endregion
    }
}
