/*
 * The four outputs are set in XAML, and Convert picks one by the enum value; for example, Credit
 * might hold a green colour and Debit a red one.
 */
using System;
using System.Globalization;
using RenraZo.Mobile.TalveTro.Pages.Dashboard;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Converters
{
    /// <summary>
    /// One value per kind of balance (a colour, a size, a text), chosen by the balance's
    /// BalanceSummaryDisplayType.
    /// </summary>
    public class BalanceDisplayConverter : IValueConverter
    {
        public object Credit { get; set; }

        public object Zero { get; set; }

        public object Debit { get; set; }

        public object None { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The "as" cast yields null for null or any value that is not this enum, and such a
            // value takes the None branch. A string value, for example, returns None.
            switch (value as BalanceSummaryDisplayType? ?? BalanceSummaryDisplayType.None)
            {
                case BalanceSummaryDisplayType.Credit:
                    return Credit;
                case BalanceSummaryDisplayType.Zero:
                    return Zero;
                case BalanceSummaryDisplayType.Debit:
                    return Debit;
                // Reached for None and for any enum value without its own case.
                default:
                    return None;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
