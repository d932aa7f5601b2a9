// Stands in for Syncfusion's SfSegmentedControl: a View holding its segments (ItemsSource) and the selected index.
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfSegmentItem
    {
        public string Text { get; set; }
    }

    public enum SelectionIndicatorPosition { Top, Bottom, Fill, Border }

    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; }
        public SelectionIndicatorPosition Position { get; set; }
    }

    /// <summary>
    /// In this stub the look properties below are only stored: nothing draws the segments of
    /// ItemsSource or changes SelectedIndex on a tap. Syncfusion's control, by contrast, renders
    /// one segment per item and updates SelectedIndex when the user taps one.
    /// </summary>
    public class SfSegmentedControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfSegmentedControl));

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), -1, BindingMode.TwoWay);

        public static readonly BindableProperty ColorProperty = Create<Color>(nameof(Color), Color.Default);
        public static readonly BindableProperty BorderColorProperty = Create<Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BorderThicknessProperty = Create<double>(nameof(BorderThickness), 0d);
        public static readonly BindableProperty CornerRadiusProperty = Create<double>(nameof(CornerRadius), 0d);
        public static readonly BindableProperty SegmentCornerRadiusProperty = Create<double>(nameof(SegmentCornerRadius), 0d);
        public static readonly BindableProperty SegmentHeightProperty = Create<double>(nameof(SegmentHeight), 40d);
        public static readonly BindableProperty SegmentBackgroundColorProperty = Create<Color>(nameof(SegmentBackgroundColor), Color.Default);
        public static readonly BindableProperty FontColorProperty = Create<Color>(nameof(FontColor), Color.Default);
        public static readonly BindableProperty DisabledTextColorProperty = Create<Color>(nameof(DisabledTextColor), Color.Default);
        public static readonly BindableProperty SelectionTextColorProperty = Create<Color>(nameof(SelectionTextColor), Color.Default);
        public static readonly BindableProperty FontFamilyProperty = Create<string>(nameof(FontFamily), null);
        public static readonly BindableProperty FontSizeProperty = Create<double>(nameof(FontSize), 14d);
        public static readonly BindableProperty VisibleSegmentsCountProperty = Create<int>(nameof(VisibleSegmentsCount), 0);
        public static readonly BindableProperty SelectionIndicatorSettingsProperty = Create<SelectionIndicatorSettings>(nameof(SelectionIndicatorSettings), null);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderThickness { get => (double)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public double SegmentCornerRadius { get => (double)GetValue(SegmentCornerRadiusProperty); set => SetValue(SegmentCornerRadiusProperty, value); }
        public double SegmentHeight { get => (double)GetValue(SegmentHeightProperty); set => SetValue(SegmentHeightProperty, value); }
        public Color SegmentBackgroundColor { get => (Color)GetValue(SegmentBackgroundColorProperty); set => SetValue(SegmentBackgroundColorProperty, value); }
        public Color FontColor { get => (Color)GetValue(FontColorProperty); set => SetValue(FontColorProperty, value); }
        public Color DisabledTextColor { get => (Color)GetValue(DisabledTextColorProperty); set => SetValue(DisabledTextColorProperty, value); }
        public Color SelectionTextColor { get => (Color)GetValue(SelectionTextColorProperty); set => SetValue(SelectionTextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public int VisibleSegmentsCount { get => (int)GetValue(VisibleSegmentsCountProperty); set => SetValue(VisibleSegmentsCountProperty, value); }
        public SelectionIndicatorSettings SelectionIndicatorSettings { get => (SelectionIndicatorSettings)GetValue(SelectionIndicatorSettingsProperty); set => SetValue(SelectionIndicatorSettingsProperty, value); }

        private static BindableProperty Create<T>(string name, T defaultValue) =>
            BindableProperty.Create(name, typeof(T), typeof(SfSegmentedControl), defaultValue);
    }
}
