/*
 * Builds a data template row in code that shows one alert from a summary meter reading: a
 * separator line above a two-column grid holding an alert icon and its message. The icon, the text
 * and the text colour all bind to the row's binding context through the Alert path. Styles and
 * converters are looked up by key in the application-wide resources. The separator's visibility
 * also depends on the owning dashboard page's repeater view.
 */
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using ReactiveUI;
using ReactiveUI.XamForms;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Controls;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Helpers;
using RenraZo.Mobile.TalveTro.Infrastructure.Core.StringExtensions;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Tracking;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CustomerSummaryView = RenraZo.Mobile.TalveTro.Controls.CustomerSummaryView;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        private sealed partial class SummaryAlertTemplate
        {
            internal object LoadDataTemplate()
            {
                // The separator binds to the whole item (path "."). The converter parameter is the
                // summariesRepeaterView of the first DashboardPage in parentValues. If
                // parentValues is null or holds no DashboardPage, the null-conditional chain
                // passes a null parameter to the converter.
                var separator = new BoxView
                {
                    //ReSharper disable once Xamarin.StaticResourceNotResolved
                    Style = (Style)Application.Current.Resources["SummarySeparator"]
                };
                // ReSharper disable once Xamarin.StaticResourceNotResolved
                separator.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", BindingMode.Default, (IValueConverter)Application.Current.Resources["SeparatorVisibilityConverter"], parentValues?.OfType<DashboardPage>().FirstOrDefault()?.summariesRepeaterView, null, null));

                // The icon goes in row 0, column 0, the fixed 30-unit column. Its image source
                // comes from converting Alert.AlertIcon.
                var icon = new Image
                {
                    Style = (Style)Application.Current.Resources["SummaryIcon"]
                };
                icon.SetValue(Grid.RowProperty, 0);
                icon.SetValue(Grid.ColumnProperty, 0);
                // The icon is kept out of the accessibility tree, while the message label still
                // carries the alert text.
                icon.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                //ReSharper disable once Xamarin.StaticResourceNotResolved
                icon.SetBinding(Image.SourceProperty, new Binding(nameof(SummaryMeterReading.Alert) + ".AlertIcon", BindingMode.Default, (IValueConverter)Application.Current.Resources["notificationIconConverter"], null, null, null));

                // The message fills the star column. Its colour is converted from the same
                // Alert.AlertIcon value as the icon, so a change in AlertIcon updates both the
                // image and the text tint together.
                var message = new Label
                {
                    Style = (Style) Application.Current.Resources["SummaryTextLabel"]
                };
                message.SetValue(Grid.RowProperty, 0);
                message.SetValue(Grid.ColumnProperty, 1);
                message.SetBinding(Label.TextProperty, new Binding(nameof(SummaryMeterReading.Alert) + ".Message"));
                //ReSharper disable once Xamarin.StaticResourceNotResolved
                message.SetBinding(Label.TextColorProperty, new Binding(nameof(SummaryMeterReading.Alert) + ".AlertIcon", BindingMode.Default, (IValueConverter)Application.Current.Resources["notificationColourConverter"], null, null, null));

                // The 30 and * column widths and the Auto row height are parsed from strings with
                // GridLengthTypeConverter. A single Auto row lets the row grow to fit a wrapped
                // message.
                var grid = new Grid
                {
                     //ReSharper disable once Xamarin.StaticResourceNotResolved
                    Style =(Style)Application.Current.Resources["SummaryGridWithoutAction"],
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30") },
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")
                        }
                    }
                };
                grid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                grid.Children.Add(icon);
                grid.Children.Add(message);

                // The separator is added first, so it sits above the alert grid in the vertical
                // stack.
                return new StackLayout
                {
                    // ReSharper disable once Xamarin.StaticResourceNotResolved
                    Style = (Style) Application.Current.Resources["SummaryRowLayout"],
                    Children =
                    {
                        separator,
                        grid
                    }, 
                };
            }
        }
    }
}
