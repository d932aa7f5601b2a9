/*
 * Turns a year's usage group into one label of its total spend.
 */
using System;
using System.Globalization;
using System.Linq;
using RenraZo.Mobile.TalveTro.Extensions;
using RenraZo.Mobile.TalveTro.Pages.Usage;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Converters
{
    /// <summary>
    /// A year's group of months as the year's total spend, e.g. "Total £1,204.50".
    /// </summary>
    public class YearlyUsageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The group is enumerated month by month, and a month with no Consumption counts as 0.
            // For example, 400.25, a missing month and 804.25 add up to 1204.50 before formatting.
            // Any other value gives an empty string.
            return value is UsageGroupViewModel<int, MonthlyUsageViewModel> year
                ? "Total " + year.Sum(month => month.Consumption?.TotalSpend ?? 0).ToFormattedCurrencyString()
                : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
