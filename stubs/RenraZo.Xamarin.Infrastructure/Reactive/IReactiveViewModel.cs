// Stand-in for the maker's RenraZo.Xamarin.Infrastructure.Reactive page model interface.
namespace RenraZo.Xamarin.Infrastructure.Reactive
{
    public interface IReactiveViewModel
    {
        IDialogPresenter DialogPresenter { get; set; }
    }
}
