/*
 * Sizes a grid row from a boolean in absolute units.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Converters
{
    /// <summary>
    /// A row RowHeight high when true, none when false.
    /// </summary>
    public class BooleanToGridRowVisibilityConverter : IValueConverter
    {
        public double RowHeight { get; set; }

        /// <summary>
        /// Left unset, RowHeight is 0, so the row is zero high either way. With RowHeight 48, true
        /// gives 48 and false gives 0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => new GridLength(value is true ? RowHeight : 0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
