using System;
using System.Linq;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Controls
{
    /// <summary>
    /// Describes a PageIndicatorDots object
    /// </summary>
    public class PageIndicatorDots : StackLayout
    {
        /// <summary>
        /// The page count bindable property
        /// </summary>
        public static readonly BindableProperty PageCountProperty =
            BindableProperty.CreateAttached("PageCount", typeof(int), typeof(PageIndicatorDots), 0, propertyChanged: OnPageCountChanged);

        /// <summary>
        /// The position bindable property
        /// </summary>
        public static readonly BindableProperty PositionProperty = 
            BindableProperty.CreateAttached("Position", typeof(int), typeof(PageIndicatorDots), -1, propertyChanged: OnPositionChanged);

        /// <summary>
        /// Gets or sets the color of the dot
        /// </summary>
        /// <value>The color of the dot</value>
        public Color DotColor { get; set; } = Color.White;

        /// <summary>
        /// Gets or sets the color of the selected dot
        /// </summary>
        /// <value>The color of the selected dot</value>
        public Color SelectedDotColor { get; set; } = Color.White;

        /// <summary>
        /// Gets or sets the size of the dot
        /// </summary>
        /// <value>The size of the dot</value>
        public double DotSize { get; set; } = 7;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:PageIndicatorDots"/> class
        /// </summary>
        public PageIndicatorDots()
        {
            this.Spacing = 7;
            this.HorizontalOptions = LayoutOptions.Center;
            this.VerticalOptions = LayoutOptions.Center;
            this.Orientation = StackOrientation.Horizontal;
        }

        /// <summary>
        /// DotSize and DotColor are read only when a dot is created, so changing them later leaves
        /// existing dots unchanged. The radius is half the size, rounded: 7 / 2 = 3.5 becomes 4
        /// under round-half-to-even.
        /// </summary>
        private void CreateDot()
        {
            var button = new Button
            {
                HeightRequest = this.DotSize,
                WidthRequest = this.DotSize,
                CornerRadius = Convert.ToInt32(this.DotSize / 2),
                BackgroundColor = this.DotColor,
                Opacity = 0.4
            };

            // Children must hold only Buttons, because the change handlers Cast<Button> them.
            this.Children.Add(button);
        }

        #region PageCount

        /// <summary>
        /// Gets the page count
        /// </summary>
        /// <returns>The page count</returns>
        /// <param name="view">View</param>
        public static int GetPageCount(BindableObject view)
        {
            return (int)view.GetValue(PageCountProperty);
        }

        /// <summary>
        /// Sets the page count
        /// </summary>
        /// <param name="view">View</param>
        /// <param name="value">Value</param>
        public static void SetPageCount(BindableObject view, int value)
        {
            view.SetValue(PageCountProperty, value);
        }

        /// <summary>
        /// Adds or removes dots by the count difference: 0 to 3 adds three, and 3 to 1 removes two.
        /// On any bindable other than PageIndicatorDots, the value is only stored.
        /// </summary>
        private static void OnPageCountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var element = bindable as PageIndicatorDots;

            if (element == null)
            {
                return;
            }

            var oldCount = (int)oldValue;
            var newCount = (int)newValue;
            var difference = newCount - oldCount;

            if (difference > 0)
            {
                for (int i = 0; i < difference; i++)
                {
                    element.CreateDot();
                }

                // After growth the first dot is coloured as selected, whatever Position holds.
                // Selection changes colour only, and opacity stays 0.4.
                SelectDot(element.Children.Cast<Button>().ToList()[0], element);
            }
            else
            {
                if (difference < 0)
                {
                    for (int i = 0; i < -difference; i++)
                    {
                        // Dots are taken from the front, and the remaining dots keep their current
                        // colours.
                        element.Children.RemoveAt(0);
                    }
                }
            }
        }

        #endregion

        #region Position

        /// <summary>
        /// Gets the position 
        /// </summary>
        /// <returns>The position</returns>
        /// <param name="view">View</param>
        public static int GetPosition(BindableObject view)
        {
            return (int)view.GetValue(PositionProperty);
        }

        /// <summary>
        /// Sets the position 
        /// </summary>
        /// <param name="view">View</param>
        /// <param name="value">Value</param>
        public static void SetPosition(BindableObject view, int value)
        {
            view.SetValue(PositionProperty, value);
        }

        /// <summary>
        /// Resets every dot to DotColor, then colours the dot at Position. Any value of -1 or
        /// lower, including the default -1, leaves all dots unselected. Otherwise Position must be
        /// below the dot count.
        /// </summary>
        private static void OnPositionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var element = bindable as PageIndicatorDots;

            if (element == null)
            {
                return;
            }

            var position = (int)newValue;
            var dots = element.Children.Cast<Button>().ToList();

            foreach (var dot in dots)
            {
                UnselectDot(dot, element);
            }

            if (position > -1 && dots.Count > 0)
            {
                SelectDot(dots[position], element);
            }
        }

        #endregion

        #region Shared

        private static void UnselectDot(Button dot, PageIndicatorDots element)
        {
            dot.BackgroundColor = element.DotColor;
        }

        /// <summary>
        /// DotColor and SelectedDotColor both default to White, so selection shows only when one of
        /// them is changed.
        /// </summary>
        private static void SelectDot(Button dot, PageIndicatorDots element)
        {
            dot.BackgroundColor = element.SelectedDotColor;
        }

        #endregion
    }
}
