/*
 * Keeps the impersonation button's vertical alignment in step with its visibility while the page
 * is active, and sends the notifications click to the view model's command.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using CommonServiceLocator;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenraZo.Mobile.TalveTro.Services;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel> {
        readonly CompositeDisposable _subscriptions;

        public DashboardPage() {
            InitializeComponent();

            // Holds the activation registration so that it lives as long as the page.
            _subscriptions = new CompositeDisposable(
                this.WhenActivated(d => {
                    // Passing the subscription to d ends it when the page deactivates; a visible
                    // button goes to the top, a hidden one is centered.
                    d(this.WhenAnyValue(x => x.ImpersonationButton.IsVisible)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ => ImpersonationButton.VerticalOptions =
                            ImpersonationButton.IsVisible
                            ? LayoutOptions.StartAndExpand
                            : LayoutOptions.CenterAndExpand));
                })
            );
        }

        void ShowAllNotificationsClicked(object sender, EventArgs e) {
            // The command runs only once its observable is subscribed, so the empty Subscribe() is
            // needed.
            ViewModel.ShowAllNotifications.Execute().Subscribe();
        }
    }
}
