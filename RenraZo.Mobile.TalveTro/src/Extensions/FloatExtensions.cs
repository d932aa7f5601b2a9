using System.Globalization;

namespace RenraZo.Mobile.TalveTro.Extensions
{
    /// <summary>
    /// An extension class for converting float numbers to formated currency strings.
    /// </summary>
    public static class FloatExtensions
    {
        /// <summary>
        /// Converts a float to a presentable currency string, including currency symbol and decimal points.
        /// </summary>
        public static string ToFormattedCurrencyString(this float value)
        {
            var numberFormat = (NumberFormatInfo)new CultureInfo("en-GB").NumberFormat.Clone();
            // Pattern 1 puts the minus sign before the symbol, so -5.5f is shown as "-£5.50".
            numberFormat.CurrencyNegativePattern = 1;
            return value.ToString("c", numberFormat);
        }
    }
}
