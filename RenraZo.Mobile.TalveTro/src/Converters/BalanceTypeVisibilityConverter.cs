/*
 * Returns a boolean that a view's visibility binds to directly.
 */
using System;
using System.Globalization;
using RenraZo.Mobile.TalveTro.Pages.Dashboard;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Converters
{
    /// <summary>
    /// Visible when the balance is not known yet.
    /// </summary>
    public class BalanceTypeVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Null or a value of another type gives false, so the view stays hidden.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is BalanceSummaryDisplayType type && type == BalanceSummaryDisplayType.None;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
