// Stand-in for the maker's RenraZo.Xamarin.Infrastructure.Reactive.Interfaces view registry.
namespace RenraZo.Xamarin.Infrastructure.Reactive.Interfaces
{
    public interface IViewRegistry
    {
        void SetRootViewModel(object viewModel);
    }
}
