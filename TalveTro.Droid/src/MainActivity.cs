/*
 * Hosts the app's main screen: a bottom navigation bar whose items each show a Xamarin.Forms
 * ContentPage wrapped as an AndroidX fragment inside the content container. OnCreate inflates the
 * layout, sets up the toolbar and the navigation listener, and binds the view model's title to the
 * title text and logo. OnResume builds the page/fragment pairs once per instance and selects the
 * dashboard the first time. A selection flows OnNavigationItemSelected → LoadFragment → HandleMenu
 * → HandleMenuItem → DisplayTab, which swaps the visible fragment, sets the title and logs
 * analytics. Pages, pairs and the navigation view are static, so the static NavigateToTab can
 * switch tabs.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Fragment.App;
using CommonServiceLocator;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Navigation;
using ReactiveUI;
using Rg.Plugins.Popup;
using TalveTro.Droid.Common;
using RenraZo.Mobile.TalveTro;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Navigation;
using RenraZo.Mobile.TalveTro.Pages.Dashboard;
using RenraZo.Mobile.TalveTro.Pages.Main;
using RenraZo.Mobile.TalveTro.Pages.More;
using RenraZo.Mobile.TalveTro.Pages.Payments;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Pages.Statements;
using RenraZo.Mobile.TalveTro.Pages.UsageReadings;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace TalveTro.Droid
{
    [Activity(
        Label = "MainActivity",
        Theme = "@style/AppTheme.Standard",
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity, IOnApplyWindowInsetsListener, IViewFor<MainPageModel>,
        IActivatableView, IDialogPresenter, NavigationBarView.IOnItemSelectedListener
    {
        /// <summary>
        /// Pushed from OnResume and OnPause and exposed as Activated and Deactivated for ReactiveUI
        /// activation.
        /// </summary>
        private readonly Subject<Unit> _activated = new Subject<Unit>();
        private readonly Subject<Unit> _deactivated = new Subject<Unit>();
        /// <summary>
        /// Receives every OnActivityResult; StartActivityForResultAsync filters it by request code.
        /// </summary>
        private readonly Subject<(int requestCode, Result resultCode, Intent data)> _activityResult = new Subject<(int requestCode, Result resultCode, Intent data)>();
        /// <summary>
        /// Draws the alerts and loading dialogs requested through IDialogPresenter by the tab
        /// pages' view models.
        /// </summary>
        private ProgressLoader _progressLoader = new ProgressLoader();
        /// <summary>
        /// Page of the tab now shown; it gets disappearing and appearing notices on pause, resume
        /// and tab switches.
        /// </summary>
        private ContentPage _currentTabPage;
        /// <summary>
        /// Set only by CreateFragments and reset in OnCreate, so each new instance builds its
        /// fragments on first resume.
        /// </summary>
        private bool fragmentsCreated = false;

        /// <summary>
        /// Static so NavigateToTab can reach it without an instance; each OnCreate overwrites it
        /// with that activity's view.
        /// </summary>
        private static BottomNavigationView _bottomNavigation;
        /// <summary>
        /// Created by CreateContentPages and shared by every activity instance until it runs again.
        /// </summary>
        private static ContentPage _dashboardContentPage;
        private static ContentPage _paymentsContentPage;
        private static ContentPage _statementsContentPage;
        private static ContentPage _moreContentPage;
        private static ContentPage _usageReadingsContentPage;

        /// <summary>
        /// Each tab pairs its page (lifecycle notices and title) with the fragment made from it
        /// (what gets displayed).
        /// </summary>
        private static (ContentPage, Fragment) _dashboardPage;
        private static (ContentPage, Fragment) _paymentsPage;
        private static (ContentPage, Fragment) _statementsPage;
        private static (ContentPage, Fragment) _morePage;
        private static (ContentPage, Fragment) _usageReadingsPage;

        /// <summary>
        /// Fragment now in the content container; null until the first tab is shown, then hidden by
        /// DisplayTab before the next is shown.
        /// </summary>
        private Fragment _activeFragment;
        private IStateAwareDialogs _dialogs;
        private LazyViewFinder _viewFinder;
        private Toolbar _toolbar;

        /// <summary>
        /// Turns true on the first tab selection; until then OnResume selects the dashboard instead
        /// of re-notifying the current page.
        /// </summary>
        private bool _fragmentLoaded;
        /// <summary>
        /// Only assigned after the restored-state branch has returned, so it holds null; handed to
        /// the Forms initialiser in OnResume.
        /// </summary>
        private Bundle _savedInstanceState;

        /// <summary>
        /// The three dialog methods pass this activity as host to the progress loader.
        /// </summary>
        public void ShowAlert(string message, string title)
        {
            _progressLoader?.ShowAlert(this, message, title);
        }

        public void ShowLoadingDialog(string message)
        {
            _progressLoader?.ShowLoadingDialog(this, LayoutInflater, message);
        }

        public void HideLoading()
        {
            _progressLoader?.HideLoading(this);
        }

        public IObservable<Unit> Activated => _activated.AsObservable();
        public IObservable<Unit> Deactivated => _deactivated.AsObservable();
        public IObservable<(int requestCode, Result resultCode, Intent data)> ActivityResult => _activityResult.AsObservable();

        /// <summary>
        /// Subscribes before launching so a result that comes back at once is not missed;
        /// FirstAsync completes on the first result with the same code, e.g. a call with code 7
        /// ignores a result for code 3. Two pending calls with one code both complete on the same
        /// result.
        /// </summary>
        public Task<(Result result, Intent intent)> StartActivityForResultAsync(Intent intent, int requestCode)
        {
            var task = ActivityResult.Where(x => x.requestCode == requestCode).Select(x => (x.resultCode, x.data))
                .FirstAsync().ToTask();

            StartActivityForResult(intent, requestCode);
            return task;
        }

        /// <summary>
        /// Same pattern as above, launching the target activity by its type.
        /// </summary>
        public Task<(Result result, Intent intent)> StartActivityForResultAsync(Type type, int requestCode)
        {
            var task = ActivityResult.Where(x => x.requestCode == requestCode).Select(x => (x.resultCode, x.data))
                .FirstAsync().ToTask();

            StartActivityForResult(type, requestCode);
            return task;
        }

        /// <summary>
        /// Base handling runs first, then the result is pushed to every waiting subscriber.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            _activityResult.OnNext((requestCode, resultCode, data));
        }

        /// <summary>
        /// The setter casts, so assigning anything but a MainPageModel throws InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (MainPageModel) value;
        }

        public MainPageModel ViewModel { get; set; } = App.Locator.Main;

        /// <summary>
        /// Both views are found through _viewFinder, so they can only be read after OnCreate has
        /// set it.
        /// </summary>
        public TextView TitleTextView => _viewFinder.GetView<TextView>(Resource.Id.title);
        public ImageView GarrilixLogo => _viewFinder.GetView<ImageView>(Resource.Id.imageViewLogo);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Forms reads these layouts during base.OnCreate, so they must be set first.
            ToolbarResource = Resource.Layout.Toolbar;
            TabLayoutResource = Resource.Layout.Tabbar;

            // A restored activity is not rebuilt: it starts the splash screen and finishes;
            // base.OnCreate is still called because Android requires it.
            if (savedInstanceState is object)
            {
                StartActivity(typeof(SplashScreenActivity));
                base.OnCreate(savedInstanceState);
                Finish();
                return;
            }

            _savedInstanceState = savedInstanceState;

            fragmentsCreated = false;
            base.OnCreate(savedInstanceState);

            _dialogs = ServiceLocator.Current.GetInstance<IStateAwareDialogs>();

            // Window flags are applied before the content view is inflated.
            WindowLayout.SetWindowFlags(Window);

            SetContentView(Resource.Layout.activity_main);
            _viewFinder = new LazyViewFinder(this);

            var coordinatorLayout = FindViewById<CoordinatorLayout>(Resource.Id.coordinator);
            // Insets on the coordinator are routed to OnApplyWindowInsets, which moves the toolbar
            // below the status bar.
            ViewCompat.SetOnApplyWindowInsetsListener(coordinatorLayout, this);
            // Initialises the popup plugin with this activity, which OnBackPressed relies on.
            Popup.Init(this);
            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            // The toolbar becomes the action bar with built-in title and home/up off; the title is
            // shown through TitleTextView instead.
            if (_toolbar is object)
            {
                SetSupportActionBar(_toolbar);
                SupportActionBar.SetDisplayShowTitleEnabled(false);
                SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                SupportActionBar.SetHomeButtonEnabled(false);
            }

            _bottomNavigation = FindViewById<BottomNavigationView>(Resource.Id.bottom_navigation);
            _bottomNavigation.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilityLabeled;
            _bottomNavigation.SetOnItemSelectedListener(this);

            // Each menu item id resolves to the item's container view, so the font is set on the
            // text views found inside it.
            new[]
                {
                    _bottomNavigation.FindViewById(Resource.Id.action_dashboard),
                    _bottomNavigation.FindViewById(Resource.Id.action_usage)
                }
                .ForEach(x => { SetLabelTypeface(x, Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "MuseoSansRounded_300.otf")); });

            // ShowTitle switches the header between the title text and the logo: true shows the
            // title and hides the logo, false the reverse.
            this.WhenAnyValue(x => x.ViewModel.Title)
                .BindTo(this, view => view.TitleTextView.Text);

            this.OneWayBind(ViewModel, viewModel => viewModel.ShowTitle,
                view => view.TitleTextView.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone);

            this.OneWayBind(ViewModel, viewModel => viewModel.ShowTitle,
                view => view.GarrilixLogo.Visibility, value => value ? ViewStates.Gone : ViewStates.Visible);
        }

        /// <summary>
        /// Signals deactivation and tells the visible tab's page it is disappearing.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            _deactivated.OnNext(System.Reactive.Unit.Default);
            (_currentTabPage as BaseView)?.SendOnDisappearing();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _activated.OnNext(System.Reactive.Unit.Default);

            // Recomputes the rate-the-app prompt's visibility on every resume.
            var rateTheAppViewModel = ServiceLocator.Current.GetInstance<RateTheAppViewModel>();
            rateTheAppViewModel.SetVisibleState();

            // The first attempt assumes the pages exist; any exception from it (for example null
            // pages) leads to initialising Forms with this activity, creating the pages and trying
            // once more, and a second failure propagates.
            if (!fragmentsCreated)
            {
                try
                {
                    CreateFragments();
                }
                catch
                {
                    // Only done when the registered initialiser is the concrete FormsInitializer
                    // type.
                    if (ServiceLocator.Current.GetInstance<IFormsInitializer>() is Services.Forms.FormsInitializer formsInitializer)
                    {
                        formsInitializer.Activity = this;
                        formsInitializer.Bundle = _savedInstanceState;
                        formsInitializer.InitialiseForms();
                    }

                    CreateContentPages();
                    CreateFragments();
                }
            }

            // Setting SelectedItemId fires the item-selected listener, so the first resume shows
            // the dashboard; later resumes only re-notify the current page.
            if (!_fragmentLoaded)
            {
                _bottomNavigation.SelectedItemId = Resource.Id.action_dashboard;
            }
            else
            {
                (_currentTabPage as BaseView)?.SendOnAppearing();
            }
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();
            // Runs after resume has fully finished, telling the view model its navigation
            // completed.
            ViewModel.OnNavigationComplete(true);
        }

        /// <summary>
        /// Replaces all five pages; fragments made from the old pages stay in the pairs until
        /// CreateFragments runs again.
        /// </summary>
        public static void CreateContentPages()
        {
            _dashboardContentPage = new DashboardPage();
            _paymentsContentPage = new PaymentsPage();
            _statementsContentPage = new StatementsPage();
            _moreContentPage = new MorePage();
            _usageReadingsContentPage = new UsageReadingsPage();
        }

        /// <summary>
        /// For each tab, makes this activity the dialog presenter of the page's view model (the
        /// BindingContext must implement IReactiveViewModel or the cast throws) and wraps the page
        /// as a support fragment; the flag is set only after all five succeed.
        /// </summary>
        public void CreateFragments()
        {
            ((IReactiveViewModel) _dashboardContentPage.BindingContext).DialogPresenter = this;
            var dashboardFragment = _dashboardContentPage.CreateSupportFragment(this);

            _dashboardPage = (_dashboardContentPage, dashboardFragment);

            ((IReactiveViewModel)_paymentsContentPage.BindingContext).DialogPresenter = this;
            var paymentsFragment = _paymentsContentPage.CreateSupportFragment(this);
            _paymentsPage = (_paymentsContentPage, paymentsFragment);

            ((IReactiveViewModel)_statementsContentPage.BindingContext).DialogPresenter = this;
            var statementsFragment = _statementsContentPage.CreateSupportFragment(this);
            _statementsPage = (_statementsContentPage, statementsFragment);

            ((IReactiveViewModel)_moreContentPage.BindingContext).DialogPresenter = this;
            var moreFragment = _moreContentPage.CreateSupportFragment(this);
            _morePage = (_moreContentPage, moreFragment);

            ((IReactiveViewModel)_usageReadingsContentPage.BindingContext).DialogPresenter = this;
            var usageReadingsFragment = _usageReadingsContentPage.CreateSupportFragment(this);
            _usageReadingsPage = (_usageReadingsContentPage, usageReadingsFragment);

            fragmentsCreated = true;
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Records under FRAGMENT_LOADED whether any tab has been shown.
            outState.PutBoolean("FRAGMENT_LOADED", _fragmentLoaded);
            base.OnSaveInstanceState(outState);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum]Android.Content.PM.Permission[] grantResults)
        {
            // Permission results reach Plugin.Permissions before base handling.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnDestroy()
        {
            // Suspends dashboard monitoring, clears the title and the selected site; any exception
            // is swallowed so base.OnDestroy always runs.
            try
            {
                var dashboardPageModel = ServiceLocator.Current.GetInstance<DashboardPageModel>();
                dashboardPageModel.SuspendLifecycleMonitoring();
                ViewModel.Title = null;

                var accountsService = ServiceLocator.Current.GetInstance<IAccountsService>();
                accountsService.ClearSelectedSite();
            }
            catch
            {
            }

            base.OnDestroy();
        }

        protected override void Dispose(bool disposing)
        {
            // The subjects are disposed only on a managed dispose.
            if (disposing)
            {
                _activated?.Dispose();
                _deactivated?.Dispose();
                _activityResult?.Dispose();
            }

            base.Dispose(disposing);
        }

        private void LoadFragment(int id)
        {
            // Marks that a tab has been shown so later resumes stop reselecting the dashboard.
            _fragmentLoaded = true;
            HandleMenu(id);
        }

        /// <summary>
        /// Walks the view tree depth first and sets the typeface on every TextView; views that are
        /// neither are left alone.
        /// </summary>
        private static void SetLabelTypeface(Android.Views.View view, Typeface typeface)
        {
            if (view is TextView textView)
            {
                textView.Typeface = typeface;
            }
            else if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    SetLabelTypeface(group.GetChildAt(i), typeface);
                }
            }
        }

        /// <summary>
        /// Analytics event name for a tapped item; unknown ids fall back to the dashboard event.
        /// </summary>
        private static string GetPageTitle(int pageId)
        {
            switch (pageId)
            {
                case Resource.Id.action_dashboard:
                    return "BottomNavigation_DashboardTapped";
                case Resource.Id.action_usage:
                    return "BottomNavigation_UsageTapped";
                case Resource.Id.action_payments:
                    return "BottomNavigation_PaymentsTapped";
                case Resource.Id.action_bills:
                    return "BottomNavigation_BillsTapped";
                case Resource.Id.action_more:
                    return "BottomNavigation_MoreTapped";
                default:
                    return "BottomNavigation_DashboardTapped";
            }
        }

        private void HandleMenu(int pageId)
        {
            // Maps a menu id to its page/fragment pair and tag; unknown ids do nothing.
            switch (pageId)
            {
                case Resource.Id.action_dashboard:
                    HandleMenuItem(_dashboardPage, "dashboardFragment");
                    break;

                case Resource.Id.action_usage:
                    HandleMenuItem(_usageReadingsPage, "usageReadingsFragment");
                    break;

                case Resource.Id.action_payments:
                    HandleMenuItem(_paymentsPage, "paymentsFragment");
                    break;

                case Resource.Id.action_bills:
                    HandleMenuItem(_statementsPage, "statementsFragment");
                    break;

                case Resource.Id.action_more:
                    HandleMenuItem(_morePage, "moreFragment");
                    break;
            }
        }

        private void HandleMenuItem((ContentPage, Fragment) menuPage, string tag)
        {
            // Re-tapping the visible tab does nothing, so it gets no duplicate notices or
            // analytics.
            if (menuPage.Item2.IsVisible)
            {
                return;
            }

            (_currentTabPage as BaseView)?.SendOnDisappearing();

            // Only a fragment already added gets the appearing notice here; one added for the
            // first time does not get this call.
            if (menuPage.Item2.IsAdded)
            {
                (menuPage.Item1 as BaseView)?.SendOnAppearing();
            }

            _currentTabPage = menuPage.Item1;

            DisplayTab(menuPage.Item2, tag, menuPage.Item1.Title);
        }

        /// <summary>
        /// One transaction hides the previous fragment, attaches a detached fragment or adds a new
        /// one under its tag, shows it and commits at once; allowing state loss lets it run even
        /// after state has been saved.
        /// </summary>
        private void DisplayTab(Fragment fragment, string tag, string pageTitle)
        {
            var transaction = SupportFragmentManager.BeginTransaction();

            if (_activeFragment is object)
            {
                transaction.Hide(_activeFragment);
            }

            if (fragment.IsDetached)
            {
                transaction.Attach(fragment);
            }
            else if(!fragment.IsAdded)
            {
                transaction.Add(Resource.Id.content, fragment, tag);
            }

            transaction
                .Show(fragment)
                .CommitNowAllowingStateLoss();

            _activeFragment = fragment;

            ViewModel.Title = pageTitle;
            // An empty or null page title hides the title and shows the logo.
            ViewModel.ShowTitle = !string.IsNullOrEmpty(pageTitle);

            var analyticsTracker = ServiceLocator.Current.GetInstance<IAnalyticsTracker>();
            analyticsTracker.TrackEvent(GetPageFocusTitle(tag));
        }

        /// <summary>
        /// Focus event name for a fragment tag; unknown tags fall back to the dashboard event.
        /// </summary>
        private static string GetPageFocusTitle(string tag)
        {
            switch (tag)
            {
                case "dashboardFragment":
                    return "Dashboard_InFocus";
                case "usageReadingsFragment":
                    return "Usage_InFocus";
                case "paymentsFragment":
                    return "Payments_InFocus";
                case "statementsFragment":
                    return "Bills_InFocus";
                case "moreFragment":
                    return "MorePage_InFocus";
                default:
                    return "Dashboard_InFocus";
            }
        }

        /// <summary>
        /// Logs the request, then sets the selection, which fires the listener path like a tap; an
        /// unknown enum value throws after logging and leaves the selection unchanged. Needs an
        /// OnCreate to have set _bottomNavigation.
        /// </summary>
        public static void NavigateToTab(MainPageTabs requestedTab)
        {
            var analyticsTracker = ServiceLocator.Current.GetInstance<IAnalyticsTracker>();
            analyticsTracker.TrackEvent("DashboardNavigateToTab_" + requestedTab);

            _bottomNavigation.SelectedItemId = requestedTab switch
            {
                MainPageTabs.Dashboard => Resource.Id.action_dashboard,
                MainPageTabs.Usage => Resource.Id.action_usage,
                MainPageTabs.Payments => Resource.Id.action_payments,
                MainPageTabs.Statements => Resource.Id.action_bills,
                MainPageTabs.More => Resource.Id.action_more,
                _ => throw new ArgumentOutOfRangeException(nameof(requestedTab)),
            };
        }

        public override void OnBackPressed()
        {
            // The popup plugin gets the back press first and calls base.OnBackPressed when no
            // popup handles it.
            Popup.SendBackPressed(base.OnBackPressed);
        }

        /// <summary>
        /// Gives the toolbar a top margin equal to the status-bar inset, e.g. an inset of 63 px
        /// yields a 63 px margin; the insets are returned unconsumed.
        /// </summary>
        public WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets)
        {
            var systemWindowInsetTop = insets.SystemWindowInsetTop;

            var toolBar = _viewFinder.GetView<Toolbar>(Resource.Id.toolbar);
            LinearLayout.LayoutParams tlp = new(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent,
                0);
            tlp.SetMargins(0, systemWindowInsetTop, 0, 0);

            toolBar.LayoutParameters = tlp;

            return insets;
        }

        public bool OnNavigationItemSelected(IMenuItem item)
        {
            var analyticsTracker = ServiceLocator.Current.GetInstance<IAnalyticsTracker>();
            analyticsTracker.TrackEvent(GetPageTitle(item.ItemId));

            LoadFragment(item.ItemId);

            // Returning true marks the tapped item as selected.
            return true;
        }
    }
}
