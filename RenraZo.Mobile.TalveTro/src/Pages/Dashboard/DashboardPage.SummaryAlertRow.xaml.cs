/*
 * Builds the data template for dashboard summary alert rows. Each row is a horizontal stack of an
 * icon and a message label, both bound to the item's Alert. Two converters read the alert's icon
 * value: one turns it into an image file source, the other decides whether the icon is shown.
 */
using System;
using System.Globalization;
using ReactiveUI;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        DataTemplate CreateSummaryAlertTemplate()
        {
            return new DataTemplate(() =>
            {
                var alertIcon = new Image();
                // The icon's text name, lowercased, is used as the file name. For example, a value
                // whose ToString gives "Warning" loads "warning".
                alertIcon.SetBinding(Image.SourceProperty, new Binding("Alert.AlertIcon", converter: new AlertIconImageConverter()));
                // When Alert.AlertIcon is not an AlertIcon, for example null, this hides the
                // image. The source converter returns null in that same case.
                alertIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("Alert.AlertIcon", converter: new HasAlertIconConverter()));

                var alertMessage = new Label();
                alertMessage.SetBinding(Label.TextProperty, new Binding("Alert.Message", BindingMode.TwoWay));

                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { alertIcon, alertMessage }
                };
                layout.SetBinding(BindableObject.BindingContextProperty, ".");

                return layout;
            });
        }

        sealed class AlertIconImageConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                => value is AlertIcon icon ? ImageSource.FromFile(icon.ToString().ToLowerInvariant()) : null;

            /// <summary>
            /// These Image bindings are one-way by default, so no value is converted back.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
                => null;
        }

        sealed class HasAlertIconConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                => value is AlertIcon;

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
                => null;
        }
    }
}
