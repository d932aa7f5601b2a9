/*
 * Holds the string keys that name pages and popups, and one property per page or view model that
 * resolves it from the global service locator. Each getter asks ServiceLocator.Current on every
 * read, so the locator must be set before any getter runs. A type that can't be resolved makes
 * GetInstance throw from the getter. Whether a read returns a new or a shared instance depends on
 * how that type was registered. The keys are plain strings, so matching depends on their exact
 * values, not on the constant names.
 */
using CommonServiceLocator;
using RenraZo.Mobile.TalveTro.Pages.Api;
using RenraZo.Mobile.TalveTro.Pages.Dashboard;
using RenraZo.Mobile.TalveTro.Pages.FullscreenError;
using RenraZo.Mobile.TalveTro.Pages.Login;
using RenraZo.Mobile.TalveTro.Pages.Main;
using RenraZo.Mobile.TalveTro.Pages.More;
using RenraZo.Mobile.TalveTro.Pages.Payments;
using RenraZo.Mobile.TalveTro.Pages.Readings;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Pages.SiteSelection;
using RenraZo.Mobile.TalveTro.Pages.Statements;
using RenraZo.Mobile.TalveTro.Pages.Usage;
using RenraZo.Mobile.TalveTro.Pages.UsageReadings;
using RenraZo.Mobile.TalveTro.Pages.Migration;

namespace RenraZo.Mobile.TalveTro.Framework
{
    /// <summary>
    /// The class keeps no state of its own, so every instance resolves through the same static
    /// locator and behaves alike.
    /// </summary>
    public class ViewModelLocator
    {
        #region Page Keys

        /// <summary>
        /// Keys for the migration flow. MigrationInProgressPageKey's value is
        /// "MigrationInProgress", with no Page suffix.
        /// </summary>
        public const string WelcomePageKey = "WelcomePage";
        public const string GoodbyePageKey = "GoodbyePage";
        public const string WelcomeToVelvelioPageKey = "WelcomeToVelvelioPage";
        public const string MigrationInProgressPageKey = "MigrationInProgress";
        /// <summary>
        /// AuthenticatePageKey's value is "AuthenticationPage", which is not the same word as the
        /// constant's name.
        /// </summary>
        public const string AuthenticatePageKey = "AuthenticationPage";
        public const string ChooseAuthenticationPageKey = "ChooseAuthenticationPage";
        public const string EnterPinPageKey = "EnterPinPage";
        public const string ConfirmPinPageKey = "ConfirmPinPage";
        public const string MorePageKey = "MorePage";
        public const string SiteSelectionPageKey = "SiteSelectionPage";
        public const string FullscreenErrorPageKey = "FullscreenErrorPage";
        public const string UnsupportedApiPageKey = "UnsupportedApiPage";
        public const string StaticMeterReadPageKey = "StaticMeterReadPage";
        public const string ReauthenticatePageKey = "ReauthenticatePage";
        public const string MainPageKey = "MainPage";
        public const string DashboardPageKey = "DashboardPage";
        public const string FirstRunCompletePageKey = "FirstRunCompletePage";
        public const string OptInPageKey = "OptInPage";
        public const string PrivacySettingsPageKey = "PrivacySettingsPage";
        public const string PaymentsPageKey = "PaymentsPage";
        public const string StatementsPageKey = "StatementsPage";
        public const string SubmitMeterReadingPageKey = "SubmitMeterReadingPage";
        public const string TermsAndConditionsPageKey = "TermsAndConditionsPage";
        /// <summary>
        /// nameof sets this value to "TariffDetailsPageKey", the constant's own name, so the string
        /// keeps the Key suffix that other values don't have.
        /// </summary>
        public const string TariffDetailsPageKey = nameof(TariffDetailsPageKey);
        public const string AnalyticsPageKey = "AnalyticsPage";
        public const string NotificationsPageKey = "NotificationsPage";
        public const string AddAnotherAccountPageKey = "AddAnotherAccountPage";
        public const string MeterScanPageKey = "MeterScanPage";
        public const string UsageReadingsPageKey = "UsageReadingsPage";
        public const string UsageChartPageKey = "UsageChartPage";
        public const string LogoutPageKey = "LogoutPage";
        public const string DailyUsagePageKey = "DailyUsagePage";
        public const string HalfHourlyUsagePageKey = "HalfHourlyUsagePage";
        public const string SubmitMeterReadingSuccessPageKey = "SubmitMeterReadingSuccessPage";
        public const string ServiceOutagePageKey = "ServiceOutagePage";
        /// <summary>
        /// These three values end in "PopUp", while the popup keys that follow end in "Popup". The
        /// exact casing is part of each key.
        /// </summary>
        public const string AccountSelectorPageKey = "AccountSelectorPopUp";
        public const string AccountActionSelectorPageKey = "AccountActionSelectorPopUp";
        public const string DirectDebitAccountSelectorPageKey = "DirectDebitAccountSelectorPopUp";
        public const string BalanceInfoPageKey = "BalanceInfoPopup";
        public const string PromotionNotificationPageKey = "PromotionNotificationPopup";
        public const string BalanceUnavailableInfoPageKey = "BalanceUnavailableInfoPopup";
        public const string RateTheAppPositivePageKey = "RateTheAppPositivePopup";
        public const string RateTheAppNegativePageKey = "RateTheAppNegativePopup";
        public const string AddMissingAccountPageKey = "AddMissingAccountPopup";
        public const string ZeroGraphDataPageKey = "ZeroGraphDataPopup";
        public const string PlannedServiceOutagePageKey = "PlannedServiceOutagePopup";
        public const string SmartNotificationInfoPageKey = "SmartNotificationInfoPopup";
        public const string SmartNotificationCancelPageKey = "SmartNotificationCancelPopup";
        public const string SmartNotificationDeniedPageKey = "SmartNotificationDeniedPopup";
        /// <summary>
        /// The direct debit review page key sits next to its two popup keys, whose values end in
        /// "Popup".
        /// </summary>
        public const string DirectDebitReviewPageKey = "DirectDebitReviewPage";
        public const string DirectDebitReviewInfoPageKey = "DirectDebitReviewInfoPopup";
        public const string DirectDebitReviewCalculationPageKey = "DirectDebitReviewCalculationPopup";
        /// <summary>
        /// Account detail pages. Each of these three keys has a matching resolving property at the
        /// end of the class.
        /// </summary>
        public const string LoginDetailsPageKey = "LoginDetailsPage";
        public const string ChangeEmailPageKey = "ChangeEmailPage";
        public const string ChangePasswordPageKey = "ChangePasswordPage";

        #endregion

        // Migration Pages
        public WelcomePageModel Welcome => ServiceLocator.Current.GetInstance<WelcomePageModel>();
        /// <summary>
        /// Every getter here calls GetInstance on each read and doesn't cache the object, so the
        /// container alone decides whether repeated reads share one instance.
        /// </summary>
        public GoodbyePageModel Goodbye => ServiceLocator.Current.GetInstance<GoodbyePageModel>();
        public WelcomeToVelvelioPageModel WelcomeToVelvelio => ServiceLocator.Current.GetInstance<WelcomeToVelvelioPageModel>();
        public MigrationInProgressPageModel MigrationInProgress => ServiceLocator.Current.GetInstance<MigrationInProgressPageModel>();
        public OptInPageModel OptIn => ServiceLocator.Current.GetInstance<OptInPageModel>();
        public PrivacySettingsPageModel PrivacySettings => ServiceLocator.Current.GetInstance<PrivacySettingsPageModel>();

        /// <summary>
        /// Resolved the same way as the page models, although its type is a view model.
        /// </summary>
        public AccountBalanceSummaryViewModel AccountBalanceSummary => ServiceLocator.Current.GetInstance<AccountBalanceSummaryViewModel>();

        // Authentication Pages
        public AuthenticationPageModel Authentication => ServiceLocator.Current.GetInstance<AuthenticationPageModel>();
        public ChooseAuthenticationPageModel ChooseAuthentication => ServiceLocator.Current.GetInstance<ChooseAuthenticationPageModel>();
        public EnterPinPageModel EnterPin => ServiceLocator.Current.GetInstance<EnterPinPageModel>();
        public FirstRunCompletePageModel FirstRunComplete => ServiceLocator.Current.GetInstance<FirstRunCompletePageModel>();

        // Site Selection Pages
        public SiteSelectionPageModel SiteSelection => ServiceLocator.Current.GetInstance<SiteSelectionPageModel>();


        // Main Pages
        public MainPageModel Main => ServiceLocator.Current.GetInstance<MainPageModel>();
        /// <summary>
        /// Main and Dashboard resolve the models for the pages named by MainPageKey and
        /// DashboardPageKey.
        /// </summary>
        public DashboardPageModel Dashboard => ServiceLocator.Current.GetInstance<DashboardPageModel>();

        // Error Pages
        public FullscreenErrorPageModel FullscreenError => ServiceLocator
            .Current
            .GetInstance<FullscreenErrorPageModel>();

        /// <summary>
        ///  This is the page shown to anyone who tries to use the app
        ///  on an Android device with an API that we have dropped
        ///  support for
        /// </summary>
        public UnsupportedApiPageModel UnsupportedApi => ServiceLocator.Current.GetInstance<UnsupportedApiPageModel>();

        // More Pages
        public MorePageModel More => ServiceLocator.Current.GetInstance<MorePageModel>();
        public PaymentsPageModel Payments => ServiceLocator.Current.GetInstance<PaymentsPageModel>();
        public ReadingsPageModel Readings => ServiceLocator.Current.GetInstance<ReadingsPageModel>();
        public StatementsPageModel Statements => ServiceLocator.Current.GetInstance<StatementsPageModel>();
        public UsagePageModel Usage => ServiceLocator.Current.GetInstance<UsagePageModel>();
        public UsageReadingsPageModel UsageReadings => ServiceLocator.Current.GetInstance<UsageReadingsPageModel>();
        /// <summary>
        /// This property is named UsageChartPage, not UsageChart, so references must use that exact
        /// name.
        /// </summary>
        public UsageChartPageModel UsageChartPage => ServiceLocator.Current.GetInstance<UsageChartPageModel>();
        public AnalyticsPageModel Analytics => ServiceLocator.Current.GetInstance<AnalyticsPageModel>();
        public NotificationsPageModel Notifications => ServiceLocator.Current.GetInstance<NotificationsPageModel>();
        public AddAnotherAccountPageModel AddAnotherAccount => ServiceLocator.Current.GetInstance<AddAnotherAccountPageModel>();
        public DailyUsagePageModel DailyUsage => ServiceLocator.Current.GetInstance<DailyUsagePageModel>();
        public HalfHourlyUsagePageModel HalfHourlyUsage => ServiceLocator.Current.GetInstance<HalfHourlyUsagePageModel>();

        /// <summary>
        /// TermsAndConditions through ChangePassword resolve the same way.
        /// </summary>
        public TermsAndConditionsPageModel TermsAndConditions => ServiceLocator.Current.GetInstance<TermsAndConditionsPageModel>();
        public DirectDebitReviewPageModel DirectDebitReview => ServiceLocator.Current.GetInstance<DirectDebitReviewPageModel>();
        public LoginDetailsPageModel LoginDetails => ServiceLocator.Current.GetInstance<LoginDetailsPageModel>();
        public ChangeEmailPageModel ChangeEmail => ServiceLocator.Current.GetInstance<ChangeEmailPageModel>();
        public ChangePasswordPageModel ChangePassword => ServiceLocator.Current.GetInstance<ChangePasswordPageModel>();
    }
}
