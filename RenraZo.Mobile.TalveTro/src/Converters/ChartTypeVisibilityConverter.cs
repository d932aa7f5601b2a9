/*
 * Lets each chart in a page bind to the same current ChartType while showing only its own.
 */
using System;
using System.Globalization;
using RenraZo.Mobile.TalveTro.Pages.Usage;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Converters
{
    /// <summary>
    /// Visible when the chart shown is this converter's ChartType.
    /// </summary>
    public class ChartTypeVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// If XAML does not set it, it keeps the enum's default value.
        /// </summary>
        public ChartType ChartType { get; set; }

        /// <summary>
        /// Null or a value of another type gives false, so the chart is hidden.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is ChartType chartType && chartType == ChartType;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
