/*
 * Builds one row of the active-site list in code: an optional separator line above a full-width
 * button that shows the site's address and a chevron. Each row binds to its own site item (SiteId,
 * FullAddress), but the button's command comes from the page-level context on root_layout.
 * Colours, fonts and the converter are fetched by key through FindResource.
 */
using ReactiveUI;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using RenraZo.Mobile.TalveTro.Framework;

namespace RenraZo.Mobile.TalveTro.Pages.SiteSelection
{
    public partial class SiteSelectionPage : BaseView, IViewFor<SiteSelectionPageModel>
    {
        public SiteSelectionPage()
        {
            InitializeComponent();
        }

        private View CreateActiveSiteView()
        {
            var layout = new StackLayout { Spacing = 0 };

            var separator = new BoxView();
            // Path "." passes the whole row item to the converter, with the repeater view as its
            // parameter; the converter's result decides whether the line shows.
            separator.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding(
                    ".",
                    converter: (IValueConverter)FindResource("SeparatorVisibilityConverter"),
                    converterParameter: activeSitesRepeaterView));
            separator.Margin = new Thickness(20, 0, 20, 0);
            separator.HeightRequest = 1;
            separator.BackgroundColor = (Color)FindResource("SeparatorColor");
            layout.Children.Add(separator);

            var button = new SfButton
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center
            };
            button.BackgroundColor = (Color)FindResource("White");
            // The row's BindingContext is the site item, so the command is read from root_layout's
            // BindingContext instead; a tap passes that row's SiteId.
            button.SetBinding(SfButton.CommandProperty, new Binding("BindingContext.SiteSelected", source: root_layout));
            button.SetBinding(SfButton.CommandParameterProperty, new Binding("SiteId"));
            button.SetBinding(Element.AutomationIdProperty, new Binding("SiteId"));
            // Only the button is exposed to accessibility, named by the address; the label and
            // chevron are hidden so the row is announced once.
            AutomationProperties.SetIsInAccessibleTree(button, true);
            button.SetBinding(AutomationProperties.NameProperty, new Binding("FullAddress"));

            var grid = new Grid
            {
                Padding = new Thickness(0, 6),
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The star column takes all width left after the fixed 44-unit chevron column, so long
            // addresses wrap rather than crowd the chevron.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(44) });

            var addressLabel = new Label
            {
                Margin = new Thickness(20, 10, 10, 10),
                FontFamily = (string)FindResource("MediumFontFamily"),
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)FindResource("BrownishGrey"),
                LineBreakMode = LineBreakMode.WordWrap
            };
            Grid.SetColumn(addressLabel, 0);
            addressLabel.SetBinding(Label.TextProperty, new Binding("FullAddress"));
            AutomationProperties.SetIsInAccessibleTree(addressLabel, false);
            grid.Children.Add(addressLabel);

            var chevron = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                Source = "chevron_icon",
                WidthRequest = 14,
                HeightRequest = 14
            };
            Grid.SetColumn(chevron, 1);
            AutomationProperties.SetIsInAccessibleTree(chevron, false);
            grid.Children.Add(chevron);

            button.Content = grid;
            layout.Children.Add(button);

            return layout;
        }

        /// <summary>
        /// Page resources take priority; a key missing from both dictionaries makes the application
        /// indexer throw.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
