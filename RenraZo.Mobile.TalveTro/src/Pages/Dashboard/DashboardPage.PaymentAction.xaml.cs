/*
 * Shows the dashboard's pending payment action: the container is visible only while an action item
 * exists, and its message, icon and view-payments command feed the label, image and button.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using RenraZo.Mobile.TalveTro.Framework;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamEffects;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        public DashboardPage()
        {
            InitializeComponent();
            // All bindings are tied to this disposable, so they end when the page deactivates and
            // are rebuilt on the next activation.
            this.WhenActivated(disposable =>
            {
                // A null ActionItem hides the whole container.
                this.OneWayBind(ViewModel, vm => vm.ActionItem,
                        view => view.ActionContainer.IsVisible,
                        actionItem => !object.Equals(actionItem, null))
                        .DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.ActionItem.Alert.Message,
                        view => view.ActionMessageLabel.Text)
                        .DisposeWith(disposable);
                // The icon value becomes an image source through GetImage on each change.
                this.OneWayBind(ViewModel, vm => vm.ActionItem.Alert.AlertIcon,
                        view => view.ActionImage.Source,
                        alertIcon => alertIcon.GetImage())
                        .DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.ActionItem.ViewPayments,
                        view => view.ViewPaymentButton.Command)
                        .DisposeWith(disposable);
            });
        }
    }
}
