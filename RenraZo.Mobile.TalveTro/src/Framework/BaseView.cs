using System;
using System.Reactive.Linq;
using ReactiveUI;
using RenraZo.Xamarin.Infrastructure.Reactive;
using global::Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Framework
{
    /// <summary>
    /// The app's page: tells its page model (when INavigationAware) that it appeared or went away.
    /// A page shown inside an Android fragment gets no Forms lifecycle, so its host calls
    /// SendOnAppearing/SendOnDisappearing instead.
    /// </summary>
    public class BaseView : ContentPage, IActivatableView
    {
        public BaseView()
        {
        }

        protected BaseView(object viewModel)
        {
            BindingContext = viewModel;
        }

        public void SendOnAppearing() => SendAppearing();

        public void SendOnDisappearing() => SendDisappearing();

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is INavigationAware navigationAware)
                Observable.FromAsync(navigationAware.OnViewAppearing).SubscribeSafeErrorReporting();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (BindingContext is INavigationAware navigationAware)
                Observable.FromAsync(navigationAware.OnViewDisappearing).SubscribeSafeErrorReporting();
        }
    }
}
