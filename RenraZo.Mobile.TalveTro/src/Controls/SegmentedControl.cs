/*
 * A Xamarin.Forms view that describes a segmented picker through three bindable properties: the
 * text color, the list of segment titles, and the selected title, which binds two-way by default.
 * Whenever Segments is replaced, the control raises SegmentsChanged with a Reset. It then moves
 * its collection-change subscription from the old list to the new one, so later edits to an
 * observable list are forwarded through the same event.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Controls
{
    public class SegmentedControl : View
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor),
            typeof(global::Xamarin.Forms.Color),
            typeof(SegmentedControl),
            Color.Black,
            BindingMode.OneWay,
            null,
            null,
            null,
            CoerceTextColor,
            null);

        public static readonly BindableProperty SegmentsProperty = BindableProperty.Create(
            nameof(Segments),
            typeof(IEnumerable<string>),
            typeof(SegmentedControl),
            null,
            BindingMode.OneWay,
            null,
            OnSegmentsPropertyChanged);

        public static readonly BindableProperty SelectedSegmentProperty = BindableProperty.Create(
            nameof(SelectedSegment),
            typeof(string),
            typeof(SegmentedControl),
            null,
            defaultBindingMode: BindingMode.TwoWay);

        public event NotifyCollectionChangedEventHandler SegmentsChanged;

        public Color TextColor
        {
            get => (global::Xamarin.Forms.Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public IEnumerable<string> Segments
        {
            get => (IEnumerable<string>)GetValue(SegmentsProperty);
            set => SetValue(SegmentsProperty, value);
        }

        public string SelectedSegment
        {
            get => (string)GetValue(SelectedSegmentProperty);
            set => SetValue(SelectedSegmentProperty, value);
        }

        /// <summary>
        /// Runs on every set before the value is stored, so assigning Color.Default stores Black
        /// instead; any other color passes through unchanged.
        /// </summary>
        private static object CoerceTextColor(
            BindableObject bindable, object value)
        {
            var newColor = (global::Xamarin.Forms.Color)value;

            if (newColor == global::Xamarin.Forms.Color.Default)
                newColor = global::Xamarin.Forms.Color.Black;

            return newColor;
        }

        private static void OnSegmentsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SegmentedControl)bindable;

            // The Reset is raised before resubscribing, and it fires even when the new list is
            // null or not observable, so listeners can always rebuild from the current Segments.
            control.OnSegmentsChanged(control, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            if (oldValue != null)
            {
                // Unhooking the old collection stops its later edits from reaching this control
                // after it has been replaced.
                if (oldValue is INotifyCollectionChanged notifyCollection)
                    notifyCollection.CollectionChanged -= control.OnSegmentsChanged;
            }

            if (newValue != null)
            {
                if (newValue is INotifyCollectionChanged notifyCollection)
                    notifyCollection.CollectionChanged += control.OnSegmentsChanged;
            }
        }

        /// <summary>
        /// Forwards both the property-replacement Reset and the observable list's own change args,
        /// with this control as the sender rather than the collection.
        /// </summary>
        private void OnSegmentsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (SegmentsChanged != null)
                SegmentsChanged(this, e);
        }
    }
}
