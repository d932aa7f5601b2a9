using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Converters
{
    /// <summary>
    /// Shows the separator under every item of the list given as the parameter but its last one.
    /// The list is a view with an ItemsSource (ListView, CollectionView) or a bindable layout.
    /// </summary>
    public class SeparatorVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var items = parameter is ItemsView<Cell> listView ? listView.ItemsSource
                : parameter is ItemsView itemsView ? itemsView.ItemsSource
                : parameter is BindableObject layout ? BindableLayout.GetItemsSource(layout)
                : parameter as IEnumerable;
            var last = items?.Cast<object>().LastOrDefault();
            return last == null || !Equals(last, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
