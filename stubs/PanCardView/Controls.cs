// Stands in for PanCardView's controls: the page indicators and the arrows that move the carousel they sit in.
using System.Collections;
using Xamarin.Forms;

namespace PanCardView.Controls
{
    /// <summary>
    /// This stub only holds its properties and draws nothing, unlike PanCardView's
    /// IndicatorsControl, which shows an indicator for each item in the selected or unselected
    /// style.
    /// </summary>
    public class IndicatorsControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(IndicatorsControl));

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(IndicatorsControl), 0);

        public static readonly BindableProperty SelectedIndicatorStyleProperty =
            BindableProperty.Create(nameof(SelectedIndicatorStyle), typeof(Style), typeof(IndicatorsControl));

        public static readonly BindableProperty UnselectedIndicatorStyleProperty =
            BindableProperty.Create(nameof(UnselectedIndicatorStyle), typeof(Style), typeof(IndicatorsControl));

        public static readonly BindableProperty HidesForSingleIndicatorProperty =
            BindableProperty.Create(nameof(HidesForSingleIndicator), typeof(bool), typeof(IndicatorsControl), true);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public Style SelectedIndicatorStyle { get => (Style)GetValue(SelectedIndicatorStyleProperty); set => SetValue(SelectedIndicatorStyleProperty, value); }
        public Style UnselectedIndicatorStyle { get => (Style)GetValue(UnselectedIndicatorStyleProperty); set => SetValue(UnselectedIndicatorStyleProperty, value); }
        public bool HidesForSingleIndicator { get => (bool)GetValue(HidesForSingleIndicatorProperty); set => SetValue(HidesForSingleIndicatorProperty, value); }
    }

    /// <summary>An image that moves the carousel it sits in when tapped (its TapGestureRecognizer's Command).</summary>
    public abstract class ArrowControl : ContentView
    {
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ArrowControl));

        protected ArrowControl(bool isRight)
        {
            IsRight = isRight;
            var image = new Image();
            image.SetBinding(Image.SourceProperty, new Binding(nameof(ImageSource), source: this));
            Content = image;
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (Parent is CardsView cards)
                    {
                        if (IsRight)
                            cards.Next();
                        else
                            cards.Previous();
                    }
                })
            });
        }

        public bool IsRight { get; }

        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
    }

    public class LeftArrowControl : ArrowControl
    {
        public LeftArrowControl() : base(false)
        {
        }
    }

    public class RightArrowControl : ArrowControl
    {
        public RightArrowControl() : base(true)
        {
        }
    }
}
