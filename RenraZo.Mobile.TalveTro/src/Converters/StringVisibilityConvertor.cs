using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Converters
{
    /// <summary>
    /// Visible when the string has text other than white space.
    /// </summary>
    public class StringVisibilityConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrWhiteSpace(value as string);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
