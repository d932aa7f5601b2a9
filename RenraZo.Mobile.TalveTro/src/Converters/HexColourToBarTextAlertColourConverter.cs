/*
 * Picks black or white text for a bar whose background is given as a hex string, based on a
 * weighted brightness of that colour.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Converters
{
    public class HexColourToBarTextAlertColourConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                string hex = value.ToString().Replace("#", string.Empty);

                var color = Color.FromHex(hex);
                // R, G and B each lie between 0 and 1, so luminance does too; for #FFFF00 it is
                // 0.299 + 0.587 = 0.886, which is above 0.5 and gives black text.
                double luminance = 0.299 * color.R + 0.587 * color.G + 0.114 * color.B;

                return luminance > 0.5 ? Color.Black : Color.White;
            }

            return Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
