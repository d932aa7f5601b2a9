/*
 * Picks one of two colours set in XAML by a boolean binding.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Converters
{
    public class BooleanColorConverter : IValueConverter
    {
        public Color True { get; set; }

        public Color False { get; set; }

        /// <summary>
        /// Only a boxed true returns True; null, false or any other value returns False.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is true ? True : False;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
