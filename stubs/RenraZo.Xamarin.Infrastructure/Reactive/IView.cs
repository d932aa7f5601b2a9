// Stand-in for the maker's RenraZo.Xamarin.Infrastructure.Reactive navigation service interface.
using System;
using System.Reactive;

namespace RenraZo.Xamarin.Infrastructure.Reactive
{
    /// <summary>
    /// Navigation by page model; the platform maps each page model to its view. Page models are
    /// taken as object because not every pushed page model implements IViewModel.
    /// </summary>
    public interface IView
    {
        IObservable<Unit> PushPage(object viewModel, string contract = null, bool resetStack = false, bool animated = true, bool sleepAfterPush = false);

        IObservable<Unit> PushModal(object viewModel, string contract = null, bool animated = true);

        IObservable<Unit> PopPage(bool animated = true);

        IObservable<Unit> PopModal(bool animated = true);

        /// <summary>
        /// Shows the first page; host is the platform's start screen (an Android Activity).
        /// </summary>
        IObservable<Unit> SetStartPage(object viewModel, object host);
    }
}
