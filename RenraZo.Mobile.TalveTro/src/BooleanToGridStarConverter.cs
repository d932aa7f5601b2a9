using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro
{
    /// <summary>
    /// A row or column taking the space left (one star) when true, none when false.
    /// </summary>
    public class BooleanToGridStarConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is true ? new GridLength(1, GridUnitType.Star) : new GridLength(0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
