using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using ReactiveUI;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

namespace TalveTro.Droid.NativeForms
{
    /// <summary>
    /// A dialog whose content is one Forms page, bound to the page model NavigationViewService.PushModal
    /// set; the activity under it presents the page model's alerts and loading dialog.
    /// </summary>
    public class XamarinFormsDialogFragment<TPage, TPageModel> : DialogFragment, IViewFor<TPageModel>
        where TPage : ContentPage, new()
        where TPageModel : class
    {
        public TPage Page { get; private set; }

        public TPageModel ViewModel { get; set; }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TPageModel)value;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (ViewModel is IReactiveViewModel reactiveViewModel && Activity is IDialogPresenter dialogPresenter)
            {
                reactiveViewModel.DialogPresenter = dialogPresenter;
            }

            // A new page for each showing: the fragment itself is a single instance.
            Page = new TPage { BindingContext = ViewModel };
            if (Page is IViewFor view)
            {
                view.ViewModel = ViewModel;
            }

            return Platform.CreateRendererWithContext(Page, Context).View;
        }
    }
}
