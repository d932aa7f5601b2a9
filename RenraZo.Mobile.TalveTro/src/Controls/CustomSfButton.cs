/*
 * One second after a background color change, returns the button to its Normal visual state,
 * unless a reset is already pending.
 */
namespace RenraZo.Mobile.TalveTro.Controls
{
    using System.Reactive.Concurrency;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using CommonServiceLocator;
    using RenraZo.Xamarin.Infrastructure.Reactive;
    using Syncfusion.XForms.Buttons;
    using global::Xamarin.Forms;

    public class CustomSfButton : SfButton
    {
        private bool resettingState;

        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "BackgroundColor" && !this.resettingState)
            {
                // The flag stays set until the main-thread action has run GoToState, so
                // BackgroundColor changes made in the meantime, including any the Normal state
                // applies, start no second timer.
                this.resettingState = true;
                Timer timer = null;
                // A due time of 1000 ms and a period of -1 make the timer fire once. Its callback
                // runs off the UI thread, so the state change is scheduled onto MainThread.
                timer = new Timer(
                    (object obj) =>
                    {
                        ServiceLocator
                            .Current.GetInstance<ISchedulerProvider>()
                            .MainThread.Schedule(() =>
                            {
                                VisualStateManager.GoToState(this, VisualStateManager.CommonStates.Normal);
                                this.resettingState = false;
                            });
                        timer.Dispose();
                    }, null, 1000, -1);
            }
        }
    }
}
