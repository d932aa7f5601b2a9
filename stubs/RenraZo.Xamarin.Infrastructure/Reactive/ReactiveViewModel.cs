// Stand-in for the maker's RenraZo.Xamarin.Infrastructure.Reactive page model base class.
using ReactiveUI;

namespace RenraZo.Xamarin.Infrastructure.Reactive
{
    /// <summary>
    /// The hosting screen sets DialogPresenter; it stays null until then.
    /// </summary>
    public abstract class ReactiveViewModel : ReactiveObject, IReactiveViewModel
    {
        public IDialogPresenter DialogPresenter { get; set; }
    }
}
