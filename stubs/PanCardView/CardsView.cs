// Stands in for PanCardView's CardsView/CarouselView: shows the item at SelectedIndex through ItemTemplate, moves to the next or previous item.
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using PanCardView.Controls;
using Xamarin.Forms;

namespace PanCardView
{
    /// <summary>
    /// Nothing here responds to swipes or animates a change, unlike PanCardView's CardsView, which
    /// follows the user's pan gestures. The selection changes only through SelectedIndex, Next,
    /// Previous or a tapped arrow, and the old item view is swapped for the new one at once.
    /// </summary>
    public class CardsView : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CardsView), propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CardsView), 0, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((CardsView)b).ShowCurrent());

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CardsView), propertyChanged: (b, o, n) => ((CardsView)b).ShowCurrent(true));

        public static readonly BindableProperty IsCyclicalProperty =
            BindableProperty.Create(nameof(IsCyclical), typeof(bool), typeof(CardsView), false, propertyChanged: (b, o, n) => ((CardsView)b).ShowCurrent());

        private object _currentItem;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public bool IsCyclical { get => (bool)GetValue(IsCyclicalProperty); set => SetValue(IsCyclicalProperty, value); }

        /// <summary>The view made for the selected item; null when there is no item to show.</summary>
        public View CurrentView { get; private set; }

        public int ItemsCount => ItemsSource?.Cast<object>().Count() ?? 0;

        /// <summary>Moves to the next item (to the first after the last when cyclical); false when it can't move.</summary>
        public bool Next() => MoveBy(1);

        public bool Previous() => MoveBy(-1);

        private bool MoveBy(int step)
        {
            var count = ItemsCount;
            var index = SelectedIndex + step;
            if (count == 0 || (!IsCyclical && (index < 0 || index >= count)))
                return false;
            SelectedIndex = (index % count + count) % count;
            return true;
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // Indicators placed inside the carousel follow it unless the XAML binds them itself.
            if (child is IndicatorsControl indicators)
            {
                if (!indicators.IsSet(IndicatorsControl.ItemsSourceProperty))
                    indicators.SetBinding(IndicatorsControl.ItemsSourceProperty, new Binding(nameof(ItemsSource), source: this));
                if (!indicators.IsSet(IndicatorsControl.SelectedIndexProperty))
                    indicators.SetBinding(IndicatorsControl.SelectedIndexProperty, new Binding(nameof(SelectedIndex), source: this));
            }
            if (child is ArrowControl)
                UpdateArrows();
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (CardsView)bindable;
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= view.OnItemsChanged;
            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += view.OnItemsChanged;
            view.ShowCurrent();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => ShowCurrent();

        private void ShowCurrent(bool templateChanged = false)
        {
            var item = ItemsSource?.Cast<object>().ElementAtOrDefault(SelectedIndex);
            if (templateChanged || CurrentView == null || !Equals(item, _currentItem))
            {
                if (CurrentView != null)
                    Children.Remove(CurrentView);
                _currentItem = item;
                CurrentView = item == null ? null : CreateView(item);
                if (CurrentView != null)
                    Children.Insert(0, CurrentView);
            }
            UpdateArrows();
        }

        private View CreateView(object item)
        {
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var view = template?.CreateContent() as View ?? item as View;
            if (view != null && view != item)
                view.BindingContext = item;
            return view;
        }

        private void UpdateArrows()
        {
            var count = ItemsCount;
            foreach (var arrow in Children.OfType<ArrowControl>())
                arrow.IsVisible = count > 1 && (IsCyclical || (arrow.IsRight ? SelectedIndex < count - 1 : SelectedIndex > 0));
        }
    }

    public class CarouselView : CardsView
    {
        public CarouselView()
        {
            IsCyclical = true;
        }
    }
}
