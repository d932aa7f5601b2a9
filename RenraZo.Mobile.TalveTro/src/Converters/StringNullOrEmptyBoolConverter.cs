using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Converters
{
    /// <summary>
    /// True when the value has text (a string, or a formatted string's spans).
    /// </summary>
    public class StringNullOrEmptyBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value?.ToString());

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
