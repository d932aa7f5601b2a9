/*
 * Applies the same brightness test as the bar-text converter, but returns the colour name "Black"
 * or "White" as a string; a null value still gives Color.Default.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Converters
{
    public class HexToColourConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                string hex = value.ToString().Replace("#", string.Empty);

                var color = Color.FromHex(hex);

                // Blue (#0000FF) scores only 0.114, so the result is "White"; a grey that scores
                // exactly 0.5 also gives "White" because the test is strictly greater.
                double luminance = 0.299 * color.R + 0.587 * color.G + 0.114 * color.B;
                string valueColor = luminance > 0.5 ? "Black" : "White";
                return valueColor;
            }

            return Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
