/*
 * Signing out runs in a single pass when the view appears: three stores are wiped one after
 * another, and then navigation moves to the welcome page model, which is resolved through the
 * service locator. The page class itself only loads its markup.
 */
using CommonServiceLocator;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using RenraZo.Xamarin.Infrastructure.SecureStore;
using System.Reactive;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    /// <summary>
    /// Sign-out screen model: once shown, it forgets the user (the secure store, the user's
    /// settings and the cached data) and starts again at the welcome page.
    /// </summary>
    public class LogoutPageModel : ReactiveViewModel, INavigationAware
    {
        private readonly ISecureStore _secureStore;
        private readonly IAppConfiguration _appConfiguration;
        private readonly ICacheController _cacheController;
        private readonly IView _navigationService;
        private readonly IServiceLocator _serviceLocator;

        public string Id => "LogoutPage";

        public LogoutPageModel(ISecureStore secureStore, IAppConfiguration appConfiguration, ICacheController cacheController,
            IView navigationService, IServiceLocator serviceLocator = null)
        {
            _secureStore = secureStore;
            _appConfiguration = appConfiguration;
            _cacheController = cacheController;
            _navigationService = navigationService;
            // A null argument falls back to the global locator, so callers may omit it.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;
        }

        public async Task OnViewAppearing()
        {
            // These steps run on every appearance, not once, and the stores are emptied before any
            // navigation starts.
            _secureStore.Clear();
            _appConfiguration.Clear();
            _cacheController.ResetUserData();
            // The welcome model is resolved only here, after the clearing, rather than in the
            // constructor.
            await _navigationService.PushPage(_serviceLocator.GetInstance<WelcomePageModel>(), null, true, false);
        }

        public Task OnViewDisappearing() => Task.CompletedTask;
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogoutPage : BaseView
    {
        public LogoutPage()
        {
            // Loads the markup that the attribute above compiles at build time.
            InitializeComponent();
        }
    }
}
