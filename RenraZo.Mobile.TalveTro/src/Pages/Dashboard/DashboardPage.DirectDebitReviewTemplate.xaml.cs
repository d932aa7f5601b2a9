/*
 * Builds the data template for a direct debit review action on the dashboard. Each templated item
 * supplies an Alert whose message and icon appear twice: once in a vertical summary block beside a
 * View button, and once in a horizontal detail row. A private converter turns the alert's icon
 * value into an image source for both images.
 */
using System;
using System.Globalization;

using ReactiveUI;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        private static DataTemplate CreateDirectDebitReviewActionTemplate()
            => new DataTemplate(() =>
            {
                // One converter instance per template instantiation serves both icon bindings,
                // since it keeps no state.
                var alertIconConverter = new AlertIconSourceConverter();

                var summaryAlertMessage = new Label();
                summaryAlertMessage.SetBinding(Label.TextProperty, "Alert.Message");

                var viewDirectDebitReviewButton = new Button { Text = "View" };
                // The button runs whatever command the item exposes under this name; if the item
                // has no such member, the button gets no command.
                viewDirectDebitReviewButton.SetBinding(Button.CommandProperty, nameof(SummaryDirectDebitReviewAction.ViewDirectDebitReview));

                var summaryAlertIcon = new Image();
                summaryAlertIcon.SetBinding(Image.SourceProperty, "Alert.AlertIcon", converter: alertIconConverter);

                var detailAlertMessage = new Label();
                detailAlertMessage.SetBinding(Label.TextProperty, "Alert.Message");

                var detailAlertIcon = new Image();
                detailAlertIcon.SetBinding(Image.SourceProperty, "Alert.AlertIcon", converter: alertIconConverter);

                var actionView = new StackLayout
                {
                    Children =
                    {
                        new StackLayout
                        {
                            // No orientation is set here, so the summary block stacks its children
                            // vertically, unlike the detail row below.
                            Children =
                            {
                                summaryAlertMessage,
                                viewDirectDebitReviewButton,
                                summaryAlertIcon
                            }
                        },
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                detailAlertMessage,
                                detailAlertIcon
                            }
                        }
                    }
                };
                // Path "." binds the root's context to the source itself, so every child path
                // resolves against the templated item.
                actionView.SetBinding(BindableObject.BindingContextProperty, ".");

                return actionView;
            });

        private sealed class AlertIconSourceConverter : IValueConverter
        {
            /// <summary>
            /// Any value that is not an AlertIcon, null included, yields null, so the image shows
            /// nothing.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                => value is AlertIcon icon ? icon.GetIconSource() : null;

            /// <summary>
            /// The image bindings only flow from source to view, so nothing is converted back.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
                => null;
        }
    }
}
