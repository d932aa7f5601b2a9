/*
 * Supplies XAML helpers for activity lists: the selector returns LoggedInTemplate for every item
 * whatever the item or container, and the converter maps an ActivityType value to a fixed string.
 * Because ProvideValue returns the converter itself, it can be used directly as a markup
 * extension.
 */
using System;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard.Activities
{
    class ActivityTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LoggedInTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return LoggedInTemplate;
        }
    }

    class ActivityIconConverter : global::Xamarin.Forms.Xaml.IMarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ActivityType activityType)
            {
                switch (activityType)
                {
                    case ActivityType.LoggedIn:
                        return "activitytype_wave";
                    case ActivityType.PaymentReceived:
                        return "activitytype_positive";
                    case ActivityType.ReadingRequired:
                        return "activitytype_info";
                    case ActivityType.DirectDebitPayment:
                        return "activitytype_warn";
                }
            }

            // Reached for any value that is not an ActivityType, and also for any ActivityType
            // outside the four cases above, so a new enum member without a case here throws.
            throw new ArgumentException($"value must be of type {nameof(ActivityType)}", nameof(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
