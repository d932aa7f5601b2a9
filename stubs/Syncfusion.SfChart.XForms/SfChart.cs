// Stands in for Syncfusion's SfChart: a View that keeps its axes, behaviours, legend and series; a series turns its ItemsSource into data points.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    /// <summary>
    /// In this stub the chart renders nothing, and the axes, legend, behaviours and series settings
    /// are only held, unlike Syncfusion's SfChart, which draws them. The points a series would plot
    /// can be read through GetDataPoints instead. It evaluates XBindingPath and YBindingPath on
    /// each item by reflection and turns a null Y into NaN.
    /// </summary>
    public class SfChart : View
    {
        public SfChart()
        {
            Series.CollectionChanged += OnPartsChanged;
            ChartBehaviors.CollectionChanged += OnPartsChanged;
        }

        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();
        public ObservableCollection<ChartBehavior> ChartBehaviors { get; } = new ObservableCollection<ChartBehavior>();
        public ChartAxis PrimaryAxis { get; set; }
        public ChartAxis SecondaryAxis { get; set; }
        public ChartLegend Legend { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var part in Series.Cast<BindableObject>().Concat(ChartBehaviors))
                SetInheritedBindingContext(part, BindingContext);
        }

        private void OnPartsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var part in e.NewItems?.OfType<BindableObject>() ?? Enumerable.Empty<BindableObject>())
                SetInheritedBindingContext(part, BindingContext);
        }
    }

    public class ChartDataPoint
    {
        public ChartDataPoint(object xValue, double yValue)
        {
            XValue = xValue;
            YValue = yValue;
        }

        public object XValue { get; }
        public double YValue { get; }
    }

    public enum ChartLegendIcon { None, SeriesType, Rectangle, Circle }
    public enum DataMarkerPosition { Inner, Center, Outer, Top }

    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public string Label { get; set; }
        public Color Color { get; set; }
        public bool EnableTooltip { get; set; }
        public bool EnableAnimation { get; set; }
        public double AnimationDuration { get; set; } = 1;
        public bool EnableDataPointSelection { get; set; }
        public bool ListenPropertyChange { get; set; }
        public ChartLegendIcon LegendIcon { get; set; } = ChartLegendIcon.SeriesType;
        public DataTemplate TooltipTemplate { get; set; }

        /// <summary>The points as the chart draws them now: X and Y read from each item by the binding paths.</summary>
        public IList<ChartDataPoint> GetDataPoints()
        {
            var points = new List<ChartDataPoint>();
            foreach (var item in ItemsSource ?? Enumerable.Empty<object>())
            {
                var y = Read(item, YBindingPath);
                points.Add(new ChartDataPoint(Read(item, XBindingPath), y == null ? double.NaN : Convert.ToDouble(y)));
            }
            return points;
        }

        private static object Read(object item, string path)
        {
            foreach (var name in (path ?? string.Empty).Split('.', StringSplitOptions.RemoveEmptyEntries))
                item = item?.GetType().GetProperty(name)?.GetValue(item);
            return item;
        }
    }

    public class ColumnSeries : ChartSeries
    {
        public CornerRadius CornerRadius { get; set; }
        public DataMarkerPosition DataMarkerPosition { get; set; }
    }

    public class StackingColumnSeries : ColumnSeries
    {
    }

    public enum AxisElementPosition { Inside, Outside }

    public class ChartLineStyle
    {
        public Color StrokeColor { get; set; }
    }

    public class ChartAxisTickStyle : ChartLineStyle
    {
    }

    public class ChartAxisLabelStyle
    {
        public string FontFamily { get; set; }
        public double FontSize { get; set; }
        public string LabelFormat { get; set; }
        public AxisElementPosition LabelsPosition { get; set; }
        public Color TextColor { get; set; }
    }

    public abstract class ChartAxis
    {
        public ChartLineStyle AxisLineStyle { get; set; }
        public ChartAxisTickStyle MajorTickStyle { get; set; }
        public ChartAxisLabelStyle LabelStyle { get; set; }
        public bool ShowMajorGridLines { get; set; } = true;
        public double ZoomFactor { get; set; } = 1;
        public double ZoomPosition { get; set; }
    }

    public class CategoryAxis : ChartAxis
    {
        public double Interval { get; set; }
    }

    public class NumericalAxis : ChartAxis
    {
    }

    public abstract class ChartBehavior : BindableObject
    {
    }

    public class ChartZoomPanBehavior : ChartBehavior
    {
        public bool EnableZooming { get; set; } = true;
        public bool EnablePanning { get; set; } = true;
        public bool EnableDoubleTap { get; set; } = true;
        public bool EnableSelectionZooming { get; set; }
    }

    public class ChartTooltipBehavior : ChartBehavior
    {
        public Color BackgroundColor { get; set; }
        public int Duration { get; set; }
        public Thickness Margin { get; set; }
        public double OffsetY { get; set; }
    }

    public enum LegendPlacement { Top, Bottom, Left, Right }

    public class ChartLegend
    {
        public LegendPlacement DockPosition { get; set; }
        public double IconHeight { get; set; }
        public double IconWidth { get; set; }
        public Thickness ItemMargin { get; set; }
    }
}
