// Stand-in for the maker's RenraZo.Xamarin.Infrastructure.Reactive dialog presenter interface.
namespace RenraZo.Xamarin.Infrastructure.Reactive
{
    public interface IDialogPresenter
    {
        void ShowLoadingDialog(string message);

        void HideLoading();

        void ShowAlert(string message, string title);
    }
}
