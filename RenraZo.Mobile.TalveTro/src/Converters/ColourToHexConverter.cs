/*
 * Turns a bound value into a hex colour string by parsing its text form with Xamarin.Forms'
 * ColorTypeConverter, and returns Color.Default when the value is null or cannot be parsed.
 * Converting back is not supported.
 */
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
                // Only an input that ColorTypeConverter accepts (hex, named colour, rgb()) is turned
                // into a hex string. Anything else, including null, yields Color.Default.
                bool isColor = TryParse(value.ToString(), out valueColor);

                if (isColor)
                {
                    // A named input such as "Red" parses to opaque red and comes back in hex form,
                    // so on success the target receives a string, while on failure it receives a
                    // Color object.
                    return valueColor.ToHex();
                }

                return Color.Default;
            }

            return Color.Default;
        }

        /// <summary>
        /// Wraps the type converter so that a parse failure reports false instead of throwing; only
        /// InvalidOperationException is caught, so any other exception reaches the binding.
        /// </summary>
        private static bool TryParse(string text, out Color color)
        {
            try
            {
                color = (Color)new ColorTypeConverter().ConvertFromInvariantString(text);
                return true;
            }
            catch (InvalidOperationException)
            {
                color = Color.Default;
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
