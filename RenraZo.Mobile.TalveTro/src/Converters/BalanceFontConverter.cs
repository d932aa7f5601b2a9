using System;
using System.Globalization;
using RenraZo.Mobile.TalveTro.Pages.Dashboard;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Converters
{
    /// <summary>
    /// A known balance in the medium font, an unknown one in the light font.
    /// </summary>
    public class BalanceFontConverter : IValueConverter
    {
        public string LightFont { get; set; }

        public string MediumFont { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is BalanceSummaryDisplayType type && type != BalanceSummaryDisplayType.None ? MediumFont : LightFont;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
