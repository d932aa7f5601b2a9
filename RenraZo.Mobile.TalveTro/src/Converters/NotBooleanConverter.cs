using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Converters
{
    /// <summary>
    /// True becomes false and anything else true, both ways. Also usable as a markup extension:
    /// {converters:NotBooleanConverter}.
    /// </summary>
    public class NotBooleanConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is true);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is true);

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
