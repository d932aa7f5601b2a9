/*
 * Each time the page appears, its root layout's top margin is set per platform, and on Android
 * three switches get visual states so their thumb colour follows the on or off state. The margin
 * and states are rebuilt on every appearance rather than once.
 */
using System;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Thickness = Xamarin.Forms.Thickness;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
    public partial class NotificationsPage : BaseView
    {
        public NotificationsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // iOS uses the safe-area top inset plus 9 (an inset of 44 gives 53), Android a fixed
            // 10, and any other platform throws PlatformNotSupportedException, which aborts
            // OnAppearing.
            Thickness GetMargin() =>
                Device.RuntimePlatform switch
                {
                    Device.iOS => new Thickness(0, global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<iOS>()).Top + 9, 0, 0),
                    Device.Android => new Thickness(0, 10, 0, 0),
                    _ => throw new PlatformNotSupportedException()
                };

            base.OnAppearing();
            rootLayout.Margin = GetMargin();
            if (Device.RuntimePlatform == Device.Android)
            {
                SetSwitchVisualState(MeterReadingSwitch);
                SetSwitchVisualState(BillsSwitch);
                SetSwitchVisualState(SmartSwitch);
            }
        }

        /// <summary>
        /// Sets a new CommonStates group list on the switch, replacing any groups it had, so
        /// repeated appearances don't stack states.
        /// </summary>
        private void SetSwitchVisualState(Switch switchControl)
        {
            var visualStateGroup = new VisualStateGroup { Name = "CommonStates" };
            var onState = new VisualState { Name = "On" };
            var offState = new VisualState { Name = "Off" };
            onState.Setters.Add(new Setter { Property = Switch.ThumbColorProperty, Value = Color.FromHex("#FF004687") });
            // The Off state sets a light-gray thumb, while On sets a fixed hex colour.
            offState.Setters.Add(new Setter { Property = Switch.ThumbColorProperty, Value = Color.LightGray });
            visualStateGroup.States.Add(onState);
            visualStateGroup.States.Add(offState);
            VisualStateManager.SetVisualStateGroups(switchControl, new VisualStateGroupList { visualStateGroup });
        }
    }
}
