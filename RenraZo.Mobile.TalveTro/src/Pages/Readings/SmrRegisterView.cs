/*
 * Lets an SmrRegisterViewModel, once bound, take keyboard focus off the reading entry by running
 * the unfocus on the main-thread scheduler.
 */
using Xamarin.Forms;
using CommonServiceLocator;
using System.Reactive.Concurrency;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Readings
{
    public partial class SmrRegisterView : ContentView
    {
        public SmrRegisterView()
        {
            InitializeComponent();
            ReadingEntry.Effects.Add(Effect.Resolve("RenraZo.Mobile.TalveTro.Effects.KeyboardDoneEffect"));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is SmrRegisterViewModel registerViewModel)
            {
                // Plain assignment replaces any earlier callback, so the most recently bound view
                // is the one that unfocuses.
                registerViewModel.OnDisappearing = OnDisappearing;
            }
        }

        void OnDisappearing()
        {
            var mainThread = ServiceLocator.Current.GetInstance<ISchedulerProvider>().MainThread;
            // Unfocus touches a UI control, so it is queued on the main thread rather than run on
            // the caller's thread.
            Scheduler.Schedule(mainThread, () => ReadingEntry.Unfocus());
        }
    }
}
