/*
 * Builds the meter-reading page from its XAML, exposes the carousel through a public field, and on
 * Android only gives the switch a thumb colour that follows its toggled state.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Styles = RenraZo.Mobile.TalveTro.Styles;
using PanCardView;
using PanCardView.Controls;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using RenraZo.Mobile.TalveTro.Framework;

namespace RenraZo.Mobile.TalveTro.Pages.Readings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SubmitMeterReadingPage : BaseView
    {
        public SubmitMeterReadingPage()
		{
			// This must run first, because CarouselView and MySwitch are created here and are used
			// just below.
			InitializeComponent();

            // The public field refers to the same carousel object as the XAML-named control.
            CardCarouselView = CarouselView;

            // On other platforms the switch keeps its default thumb colours.
            if (Device.RuntimePlatform == Device.Android)
            {
                var visualStateGroup = new VisualStateGroup { Name = "CommonStates" };

                var stateOn = new VisualState { Name = "On" };
                var stateOff = new VisualState { Name = "Off" };

                stateOn.Setters.Add(new Setter
                {
                    Property = Switch.ThumbColorProperty,
                    Value = Color.FromHex("#FF004687")
                });
                stateOff.Setters.Add(new Setter
                {
                    Property = Switch.ThumbColorProperty,
                    Value = Color.LightGray
                });

                visualStateGroup.States.Add(stateOn);
                visualStateGroup.States.Add(stateOff);

                // The switch moves into the On and Off visual states when toggled, so these state
                // names must match exactly.
                VisualStateManager.GetVisualStateGroups(MySwitch).Add(visualStateGroup);
            }
        }

        /// <summary>
        /// This stays null until the constructor assigns it.
        /// </summary>
        public PanCardView.CarouselView CardCarouselView;
	}
}
