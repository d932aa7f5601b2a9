using System;
using System.Globalization;
using RenraZo.Customer.Info.Nswag.Client.V4;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Converters
{
    /// <summary>
    /// An alert's icon as an image name: warning_icon, information_icon; information when unset.
    /// </summary>
    public class NotificationIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var icon = value as AlertIcon? ?? AlertIcon.Information;
            return icon.ToString().ToLowerInvariant() + "_icon";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
