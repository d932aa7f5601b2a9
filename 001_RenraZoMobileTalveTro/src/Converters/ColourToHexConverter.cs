using System;
using System.Globalization;
using System.Runtime.Serialization.Formatters;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Converters
{
    public class ColourToHexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                Color valueColor;
                // Only an input that Color.TryParse accepts is turned into a hex string. Anything
                // else, including null, yields Color.Default.
                bool isColor = Color.TryParse(value.ToString(), out valueColor);

                if (isColor)
                {
                    var hex = valueColor.ToHex();
                    return hex;
                }

                return Color.Default;
            }

            return Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
