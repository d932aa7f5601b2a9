/*
 * Lets each part of the usage tab bind to the same shown value, and only the part whose PageType
 * matches is visible.
 */
using System;
using System.Globalization;
using RenraZo.Mobile.TalveTro.Pages.UsageReadings;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Converters
{
    /// <summary>
    /// Visible when the usage tab shows this converter's PageType.
    /// </summary>
    public class UsageOrReadingsVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// If XAML does not set it, it keeps the enum's default value.
        /// </summary>
        public UsageOrReadings PageType { get; set; }

        /// <summary>
        /// Null or a value of another type gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is UsageOrReadings shown && shown == PageType;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
