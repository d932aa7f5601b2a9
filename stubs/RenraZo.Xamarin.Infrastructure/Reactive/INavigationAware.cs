// Stand-in for the maker's RenraZo.Xamarin.Infrastructure.Reactive appearing/disappearing callbacks.
using System.Threading.Tasks;

namespace RenraZo.Xamarin.Infrastructure.Reactive
{
    public interface INavigationAware
    {
        Task OnViewAppearing();

        Task OnViewDisappearing();
    }
}
