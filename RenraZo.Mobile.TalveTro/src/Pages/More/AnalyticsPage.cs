/*
 * Lays out the page each time it appears. The root layout gets a platform-specific top margin, and
 * on Android the switch's thumb colour follows its toggle state.
 */
using System;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using XamEffects;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
    public partial class AnalyticsPage : BaseView
    {
        public AnalyticsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Computes only the top offset. On any platform other than iOS or Android it throws,
            // after base.OnAppearing has already run.
            Thickness GetMargin()
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        // Insets are read on every appearance. For example, a top inset of 44
                        // gives a top margin of 53.
                        var insets = On<iOS>().SafeAreaInsets();
                        return new Thickness(0, insets.Top + 9, 0, 0);
                    case Device.Android:
                        return new Thickness(0, 10, 0, 0);
                    default:
                        throw new PlatformNotSupportedException();
                }
            }

            base.OnAppearing();
            rootLayout.Margin = GetMargin();

#pragma warning disable XA0002 // Xamarin APIs for which there are locations to consider improving the resulting app size.
            if (Device.RuntimePlatform == Device.Android)
            {
                // Switch moves between states named On and Off within CommonStates, so these names
                // must match exactly for the setters to apply.
                var group = new VisualStateGroup
                {
                    Name = "CommonStates"
                };
                var stateOn = new VisualState { Name = "On" };
                stateOn.Setters.Add(new Setter { Property = Switch.ThumbColorProperty, Value = Color.FromHex("#FF004687") });

                var stateOff = new VisualState { Name = "Off" };
                stateOff.Setters.Add(new Setter { Property = Switch.ThumbColorProperty, Value = Color.LightGray });

                group.States.Add(stateOn);
                group.States.Add(stateOff);

                // This replaces any groups already on MySwitch, so repeated appearances do not
                // stack groups.
                VisualStateManager.SetVisualStateGroups(MySwitch, new VisualStateGroupList { group });
            }
#pragma warning restore XA0002 // Xamarin APIs for which there are locations to consider improving the resulting app size.
        }
    }
}
