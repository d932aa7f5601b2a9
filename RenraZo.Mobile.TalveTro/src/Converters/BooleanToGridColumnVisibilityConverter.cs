/*
 * Turns a boolean binding into a grid column width, with the width set in XAML through Width.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Converters
{
    /// <summary>
    /// A column Width wide when true, none when false.
    /// </summary>
    public class BooleanToGridColumnVisibilityConverter : IValueConverter
    {
        public double Width { get; set; }

        /// <summary>
        /// Only a boxed true gives Width; false, null or any other value gives zero. With Width 48,
        /// true gives an absolute width of 48.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => new GridLength(value is true ? Width : 0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
