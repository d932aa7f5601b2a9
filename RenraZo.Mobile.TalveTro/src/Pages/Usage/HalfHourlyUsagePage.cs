/*
 * Page that shows half-hourly usage, built on ReactiveUI. Its view model comes from the service
 * locator and also serves as the binding context. A pull-to-refresh gesture runs the view model's
 * Refresh command, and IsBusy is bound back so the spinner follows the work. On each appearance,
 * top margins are set per platform, and only iOS and Android are supported.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using RenraZo.Mobile.TalveTro.Framework;
using Device = Xamarin.Forms.Device;
using View = Xamarin.Forms.View;
using ScrollView = Xamarin.Forms.ScrollView;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HalfHourlyUsagePage : BaseView, IViewFor<HalfHourlyUsagePageModel>
    {
        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Setting the view model through the interface updates BindingContext and ViewModel
            // together, so XAML bindings and ReactiveUI bindings see the same instance.
            set => BindingContext = ViewModel = (HalfHourlyUsagePageModel)value;
        }

        public HalfHourlyUsagePageModel ViewModel { get; set; } = ServiceLocator.Current.GetInstance<HalfHourlyUsagePageModel>();

        public HalfHourlyUsagePage()
        {
            InitializeComponent();
            BindingContext = ViewModel;

            // Each Refreshing event is turned into Unit.Default so it can invoke the Refresh
            // command.
            RefreshView.Events().Refreshing
                       .Select(_ => Unit.Default)
                       .InvokeCommand(this, x => x.ViewModel.Refresh);

            // Without this binding the refresh spinner would never stop once Refresh has finished.
            this.OneWayBind(ViewModel, x => x.IsBusy, x => x.RefreshView.IsRefreshing);

            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android, the existing content is moved into a new ScrollView, which becomes
                // the refresh view's content.
                var scrollview = new ScrollView()
                {
                    Content = RefreshView.Content
                };
                RefreshView.Content = scrollview;
            }
        }

        protected override void OnAppearing()
        {
            Thickness GetMargin()
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        // Only the top safe-area inset is used. For example, an inset of 44 gives
                        // a margin of (0,44,0,0).
                        var (_, top, _, _) = On<iOS>().SafeAreaInsets();
                        return new Thickness(0, top, 0, 0);
                    case Device.Android:
                        return new Thickness(0, 10, 0, 0);
                    default:
                        throw new PlatformNotSupportedException();
                }
            }

            Thickness GetOutageMargin()
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        var (_, top, _, _) = On<iOS>().SafeAreaInsets();
                        // The outage banner sits 10 below the content margin. With an inset of 44
                        // its top margin is 54.
                        return new Thickness(0, top + 10, 0, 0);
                    case Device.Android:
                        return new Thickness(0, 20, 0, 0);
                    default:
                        throw new PlatformNotSupportedException();
                }
            }

            // The margins are computed on every appearance rather than once in the constructor.
            base.OnAppearing();

            //Fix Messy UI on Android because of toolbar ontop and scrollable stuff
            RefreshView.Margin = GetMargin();
            RootOutage.Margin = GetOutageMargin();
        }
    }
}
