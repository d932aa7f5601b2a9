using Android.OS;
using CommonServiceLocator;
using ReactiveUI;
using RenraZo.Xamarin.Infrastructure.Reactive;
using TalveTro.Droid.Common;
using TalveTro.Droid.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TalveTro.Droid.NativeForms
{
    /// <summary>
    /// An activity whose content is one Forms page, bound to the page model it was pushed with (or,
    /// started by the system, the page model the container holds). It presents the page model's
    /// alerts and loading dialog.
    /// </summary>
    public class XamarinFormsActivity<TPage, TPageModel> : FormsAppCompatActivity, IViewFor<TPageModel>, IDialogPresenter
        where TPage : ContentPage, new()
        where TPageModel : class
    {
        private readonly ProgressLoader _progressLoader = new ProgressLoader();

        public TPage Page { get; private set; }

        public TPageModel ViewModel { get; set; }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TPageModel)value;
        }

        public void ShowAlert(string message, string title)
        {
            _progressLoader.ShowAlert(this, message, title);
        }

        public void ShowLoadingDialog(string message)
        {
            _progressLoader.ShowLoadingDialog(this, LayoutInflater, message);
        }

        public void HideLoading()
        {
            _progressLoader.HideLoading(this);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ViewModel = NavigationViewService.TakeViewModel(Intent) as TPageModel ?? ServiceLocator.Current.GetInstance<TPageModel>();
            Page = new TPage { BindingContext = ViewModel };
            if (Page is IViewFor view)
            {
                view.ViewModel = ViewModel;
            }

            SetContentView(Page.GetOrCreateRenderer(this).View);
        }

        protected override void OnResume()
        {
            // Page models are shared, so the screen in front takes their dialogs back.
            if (ViewModel is IReactiveViewModel reactiveViewModel)
            {
                reactiveViewModel.DialogPresenter = this;
            }

            base.OnResume();
        }
    }
}
