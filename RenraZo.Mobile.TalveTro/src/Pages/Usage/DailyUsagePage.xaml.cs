/*
 * Shows a pull-to-refresh daily usage screen whose view model is resolved from the service locator
 * as the page is built. Pulling down the refresh view runs the view model's Refresh command, and
 * the view model's IsBusy drives the refresh spinner. Each time the page appears, its content is
 * pushed below the iOS safe area, or down by fixed amounts on Android.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using CommonServiceLocator;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class DailyUsagePage : BaseView, IViewFor<DailyUsagePageModel>
  {
    public DailyUsagePage()
    {
      InitializeComponent();

      // The property initializer runs before this constructor body, so ViewModel already holds the
      // resolved instance here.
      BindingContext = ViewModel;

      RefreshView
        .Events()
        .Refreshing
        .Select(_ => Unit.Default)
        .InvokeCommand(this, x => x.ViewModel.Refresh);

      this.OneWayBind(ViewModel,
        x => x.IsBusy,
        x => x.RefreshView.IsRefreshing);

      if (Device.RuntimePlatform == Device.Android)
      {
        // Android only: the existing refresh content is wrapped in a ScrollView.
        var scrollView = new ScrollView {Content = RefreshView.Content};
        RefreshView.Content = scrollView;
      }
    }

    public DailyUsagePageModel ViewModel { get; set; } = ServiceLocator.Current.GetInstance<DailyUsagePageModel>();

    protected override void OnAppearing()
    {
      Thickness GetMargin()
      {
        switch (Device.RuntimePlatform)
        {
          case Device.iOS:
            (double left, double top, double right, double bottom) = On<iOS>().SafeAreaInsets();
            return new Thickness(0, top, 0, 0);
          case Device.Android:
            return new Thickness(0, 10, 0, 0);

          // Any platform other than iOS or Android throws when the page appears.
          default:
            throw new PlatformNotSupportedException();
        }
      } 
      
      Thickness GetOutageMargin()
      {
        switch (Device.RuntimePlatform)
        {
          case Device.iOS:
            (double left, double top, double right, double bottom) = On<iOS>().SafeAreaInsets();
            // The outage area sits 10 below the refresh view: a top inset of 44 gives 44 and 54,
            // while Android gives 10 and 20.
            return new Thickness(0, top + 10, 0, 0);
          case Device.Android:
            return new Thickness(0, 20, 0, 0);

          default:
            throw new PlatformNotSupportedException();
        }
      }
      
      base.OnAppearing();
      RefreshView.Margin = GetMargin();
      RootOutage.Margin = GetOutageMargin();
    }

    object IViewFor.ViewModel
    {
      get => ViewModel;
      // Keeps BindingContext and ViewModel on the same object; a value of any other type throws
      // InvalidCastException.
      set => BindingContext = ViewModel = (DailyUsagePageModel)value;
    }
  }
}
