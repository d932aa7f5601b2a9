/*
 * Builds in code the row template for the inactive sites list on the site selection page. Each row
 * is a vertical stack of a one-unit separator line above a full-width white button whose content
 * is a grid holding the site's address and a chevron icon. Bindings without a source resolve
 * against the row's item. The button command is instead read from root_layout's binding context,
 * so every row invokes the same command with the same fixed parameter.
 */
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.SiteSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteSelectionPage : BaseView, IViewFor<SiteSelectionPageModel>
    {

        public DataTemplate LoadDataTemplate()
        {
            // The factory lambda runs once per created row, so each row gets its own new views
            // rather than sharing instances.
            return new DataTemplate(() =>
            {
                var StackLayoutMain = new StackLayout
                {
                    Spacing = 0
                };

                var gradientBoxView = new BoxView
                {
                    Margin = new Thickness(20, 0, 20, 0),
                    HeightRequest = 1,
                    BackgroundColor = (Color)Application.Current.Resources["SeparatorColor"]
                };

                // Path "." passes the whole row item to the converter, with the repeater view as
                // its parameter, so visibility can depend on that view as well as on the item.
                gradientBoxView.SetBinding(BoxView.IsVisibleProperty, new Binding
                {
                    Converter =
                        (IValueConverter)Resources["SeparatorVisibilityConverter"],
                    ConverterParameter = inactiveSitesRepeaterView,
                    Path = "."
                });

                StackLayoutMain.Children.Add(gradientBoxView);

                var innerbutton = new Syncfusion.XForms.Buttons.SfButton
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = (Color)Application.Current.Resources["White"]
                };

                // Setting Source to root_layout makes this binding ignore the row item's binding
                // context and read ViewLink from the layout's context at runtime.
                innerbutton.SetBinding(Syncfusion.XForms.Buttons.SfButton.CommandProperty, new Binding
                {
                    Source = root_layout,
                    Path = "BindingContext.ViewLink"
                });

                // The parameter is a constant, identical for every row whatever item it shows.
                innerbutton.CommandParameter = "https://portal.example/your-account/login";

                var grid = new Grid
                {
                    Padding = new Thickness(0, 6, 0, 6),
                    ColumnSpacing =0,
                    RowSpacing = 0,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition
                        {
                            // The star column takes whatever width the fixed 44-unit chevron
                            // column leaves; a 360-unit grid gives the label 316.
                            Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")
                        },
                        new ColumnDefinition
                        {
                            Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("44")
                        }
                    }
                };

                var label = new Label
                {
                    Margin = new Thickness(20, 10, 10, 10),
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["LightFontFamily"],
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("15"),
                    FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("None"),
                    TextColor = (Color)Application.Current.Resources["BrownishGrey"],
                    LineBreakMode = LineBreakMode.WordWrap
                };
                Grid.SetColumn(label, 0);

                label.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "FullAddress"
                });

                grid.Children.Add(label);

                var image = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("chevron_icon"),
                    WidthRequest = 14,
                    HeightRequest = 14

                };
                Grid.SetColumn(image, 1);

                grid.Children.Add(image);

                // The grid becomes the button's content, so a tap anywhere on the address or
                // chevron fires the bound command.
                innerbutton.Content = grid;
                StackLayoutMain.Children.Add(innerbutton);

                return StackLayoutMain;
            });
        }

    }
}
