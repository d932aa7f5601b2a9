/*
 * Builds the privacy settings page and, on Android only, gives the MySwitch thumb a dark blue
 * color when on and light gray when off.
 */
using Serilog;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    public partial class PrivacySettingsPage : BaseView
    {
        public PrivacySettingsPage()
        {
            
            InitializeComponent();

            if(Device.RuntimePlatform == Device.Android)
            {
                VisualStateGroup vsg = new VisualStateGroup { Name = "CommonStates" };

                // The names CommonStates, On and Off match the states a Switch enters when
                // toggled, so each setter applies as the switch flips.
                VisualState vsGroupOn = new VisualState { Name = "On" };
                VisualState vsGroupOff = new VisualState { Name = "Off" };

                vsGroupOn.Setters.Add(new Setter { Property = Switch.ThumbColorProperty, Value = Color.FromHex("#FF004687") });
                vsGroupOff.Setters.Add(new Setter { Property = Switch.ThumbColorProperty, Value = Color.LightGray });

                vsg.States.Add(vsGroupOn);
                vsg.States.Add(vsGroupOff);

                var visualElement = (VisualElement)MySwitch;

                // This runs after InitializeComponent, which creates MySwitch.
                VisualStateManager.GetVisualStateGroups(visualElement).Add(vsg);


            }

        }
    }
}
