/*
 * Builds, in code, the view tree for one quicklink row on the dashboard: a rounded button holding
 * an icon and a title, with a one-unit separator above it. The icon, title, command parameter and
 * automation names bind to properties of the row's QuicklinkViewModel. The command comes from the
 * scroll view's binding context, so every row shares one ViewQuicklink command. Colors, the font
 * and the separator converter are read through GetResource, which checks page resources first and
 * then application resources.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Controls;
using RenraZo.Mobile.TalveTro.Framework;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        /// <summary>
        /// Looks in the page's own dictionary first and falls back to the application dictionary,
        /// whose indexer throws if the key is in neither.
        /// </summary>
        private object GetResource(string key)
        {
            if (this.Resources != null && this.Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Each call builds a new, independent tree and returns its root Grid.
        /// </summary>
        private object LoadDataTemplate()
        {
            // The label is left out of the accessibility tree because the button below takes it as
            // its label; Android gets a 5-unit top margin and iOS none.
            var quicklinkLabel = new Label
            {
                StyleId = "quicklinkLabel",
                VerticalOptions = LayoutOptions.Center,
                FontFamily = (OnPlatform<string>) this.GetResource("RegularFontFamily"),
                FontSize = 15,
                TextColor = (Color) this.GetResource("Hyperlink"),
                Margin = new OnPlatform<Thickness>
                {
                    Platforms = { new On { Platform = new List<string>(1) {"iOS"}, Value = "0,0,0,0" },
                                  new On { Platform = new List<string>(1) { "Android" }, Value = "0,5,0,0" } }
                }
            };
            Grid.SetRow(quicklinkLabel, 0);
            Grid.SetColumn(quicklinkLabel, 1);
            AutomationProperties.SetIsInAccessibleTree(quicklinkLabel, false);
            quicklinkLabel.SetBinding(Label.TextProperty, nameof(QuicklinkViewModel.Title));

            var icon = new Image
            {
                Margin = new Thickness(18, 15, 9, 15),
                HeightRequest = 22,
                WidthRequest = 28,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit
            };
            Grid.SetRow(icon, 0);
            Grid.SetColumn(icon, 0);
            AutomationProperties.SetIsInAccessibleTree(icon, false);
            icon.SetBinding(Image.SourceProperty, nameof(QuicklinkViewModel.IconSource));

            // Column 0 sizes to the icon: 28 wide plus 18 and 9 of margin gives 55 units. Column 1
            // takes the rest of the width for the title.
            var content = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0),
                HeightRequest = 50,
                RowDefinitions =
                {
                    new RowDefinition {Height = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                    new ColumnDefinition {Width = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("*")},
                },
                Children =
                {
                    icon,
                    quicklinkLabel
                }
            };
            AutomationProperties.SetIsInAccessibleTree(content, false);

            // Only the button stays in the accessibility tree, so a screen reader meets one
            // element per row, named by the title.
            var button = new CustomSfButton
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = new Thickness(6),
                BackgroundColor = (Color) this.GetResource("White"),
                Content = content
            };
            Grid.SetRow(button, 1);
            AutomationProperties.SetLabeledBy(button, quicklinkLabel);
            AutomationProperties.SetIsInAccessibleTree(button, true);
            // The command is bound through scroll_view's BindingContext because the row's own
            // context is the quicklink item. The item's Url is passed as the command parameter.
            button.SetBinding(SfButton.CommandProperty, new Binding("BindingContext.ViewQuicklink", source: this.scroll_view));
            button.SetBinding(SfButton.CommandParameterProperty, nameof(QuicklinkViewModel.Url));
            button.SetBinding(Element.AutomationIdProperty, nameof(QuicklinkViewModel.Title));
            button.SetBinding(AutomationProperties.NameProperty, nameof(QuicklinkViewModel.Title));

            var separator = new BoxView
            {
                Margin = new Thickness(18, 0, 18, 0),
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 1,
                BackgroundColor = (Color) this.GetResource("SeparatorColor"),
            };
            Grid.SetRow(separator, 0);
            // The converter gets the whole item as its value and quicklinksRepeaterView as its
            // parameter, so visibility is decided per row.
            separator.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(".",
                    converter: (IValueConverter) this.GetResource("SeparatorVisibilityConverter"),
                    converterParameter: this.quicklinksRepeaterView));

            // Row 0 is fixed at 1 unit for the separator, and row 1 sizes to the button.
            var root = new Grid
            {
                Padding = new Thickness(5, 0, 20, 0),
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition {Height = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("1")},
                    new RowDefinition {Height = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("Auto")}
                },
                Children =
                {
                    separator,
                    button
                }
            };
            AutomationProperties.SetIsInAccessibleTree(root, false);

            return root;
        }
    }
}
