/*
 * Drives an auto-scroll timer for the dashboard's holiday switch alert and wires the tab carousel
 * to view model commands. The constructor chains subscriptions from SummaryTop to its Alert and
 * then to that alert's Message, so the timer always follows whichever summary and alert are
 * current. The message subscriptions live in scrollTimerDisposable, which is attached to the
 * page's Disposables whenever it is empty. Appearing re-enables the timer and shows the
 * change-password popup once, while activation binds the selection and swipe commands and answers
 * the view model's interaction by pushing the add-property page.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Timers;
using PanCardView.Processors;
using ReactiveUI;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Authentication.Password.Register;
using RenraZo.Mobile.TalveTro.Pages.Authentication.Password.Validate;
using RenraZo.Mobile.TalveTro.Pages.HydroServe;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Singletons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    // ReSharper disable once RedundantExtendsListEntry
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        public DashboardPage()
        {
            this.ViewModel = DashboardPageModel.Create();

            // Ticks every 5 seconds and repeats, but it only starts when a matching holiday switch
            // message arrives.
            var holidaySwitchScrollTimer = new Timer(5 * 1000)
            {
                AutoReset = true
            };
            // ReSharper disable once VariableHidesOuterVariable
            IDisposable toBeDisposed = null;
            var scrollTimerDisposable = new CompositeDisposable();
            this.WhenAnyValue(x => x.ViewModel.SummaryTop)
                // ReSharper disable once RedundantCapturedContext
                .Subscribe(summary =>
                {
                    // Disposing the previous alert subscription first stops a replaced summary
                    // from still driving the timer; a null summary leaves toBeDisposed null.
                    toBeDisposed?.Dispose();
                    toBeDisposed = summary?.WhenAnyValue(y => y.Alert).Subscribe(alert =>
                    {
                        if (alert == null)
                        {
                            // A non-empty composite means a message subscription exists, and Clear
                            // disposes it, so the next non-null alert starts again from an empty
                            // set.
                            if (scrollTimerDisposable.Count > 0)
                            {
                                holidaySwitchScrollTimer.Enabled = false;
                                holidaySwitchScrollTimer.Stop();
                                
                                // Clear disposables, for subsequent subscriptions
                                scrollTimerDisposable.Clear();
                            }
                            return;
                        }

                        // The composite is attached to the page only while it is empty, which
                        // means on its first use or right after a Clear.
                        if (scrollTimerDisposable.Count <= 0)
                        {
                            this.Disposables.Add(scrollTimerDisposable);
                        }
                        scrollTimerDisposable.Add(alert.WhenAnyValue(x => x.Message)
                            .Subscribe(message =>
                            {
                                // A blank or whitespace message stops scrolling but keeps the
                                // subscription, so later text can restart the timer.
                                if (string.IsNullOrWhiteSpace(message))
                                {
                                    holidaySwitchScrollTimer.Enabled = false;
                                    holidaySwitchScrollTimer.Stop();
                                    return;
                                }

                                // Configure the timer's behaviour based on the type of holiday switch alert to display
                                var defaultHolidaySwitchMessages = new[] { AppStrings.HolidaySwitchLabel, AppStrings.HolidaySwitchOffLabel, AppStrings.HolidaySwitchOnLabel };
                                // This is a case-insensitive prefix match: a message beginning
                                // with any of the three holiday switch labels scrolls, and any
                                // other text stays still.
                                if (defaultHolidaySwitchMessages.Any(m => message.StartsWith(m, StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    // Single scroll from top to bottom of message
                                    if (alert.AlertIcon == AlertIcon.Warning)
                                    {
                                        // This is the only change to Interval here, so other icons
                                        // keep whatever interval is already set.
                                        holidaySwitchScrollTimer.Interval = 20 * 1000;
                                    }
                                    // Start timer for this type of message right away
                                    holidaySwitchScrollTimer.Start();
                                    holidaySwitchScrollTimer.Enabled = true;
                                }
                                else
                                {
                                    // default - stationary
                                    holidaySwitchScrollTimer.Enabled = false;
                                    holidaySwitchScrollTimer.Stop();
                                }
                            }));
                    });
                });
            this.Events().Appearing.Subscribe(_ =>
            {
                // On return to the page, scrolling resumes whenever an alert is present, without
                // checking its message.
                if (this.ViewModel.SummaryTop?.Alert != null)
                {
                    holidaySwitchScrollTimer.Enabled = true;
                }

                if (this.ViewModel.ShowNewPasswordScreen)
                {
                    this.NavigationService.ShowPopupAsync(new PopupWrapper(new ChangePassword(true, this.NavigationService, this.PageDialogService)));
                }
                // The flag is cleared on every appearance, so the popup shows at most once each
                // time the flag is set.
                this.ViewModel.ShowNewPasswordScreen = false;
            }).DisposeWith(Disposables);

            // try adding one last time, in case we have already added it AND subsequent calls have cleared all the disposables added before.
            if (scrollTimerDisposable.Count <= 0)
            {
                this.Disposables.Add(scrollTimerDisposable);
            }
            
            // ReSharper disable once VariableHidesOuterVariable
            this.WhenActivated(disposables =>
            {
                // A missing selection command skips all of the activation wiring below, including
                // the swipe processor and the add-property handler.
                if (this.ViewModel.SelectedIndexChangedCommand == null)
                {
                    return;
                }

                // Carousel selection changes reach the command only for owners of an active
                // premise.
                if (AppSingleton.User.CustomerUsageInfo?.IsActivePremise == true && AppSingleton.User.IsOwner == true)
                {
                    this.BindCommand(this.ViewModel, x => x.SelectedIndexChangedCommand, x => x.tabCarousel.Events().SelectionChanged)
                        .DisposeWith(disposables);
                }

                // Without MoveNext there is no swipe, and the interaction handler below is not
                // registered either.
                if (this.ViewModel.MoveNext == null)
                {
                    return;
                }
                var swipeProcessor = new SwipeProcessor
                    {
                        // Left to right
                        Command = this.ViewModel.MoveNext
                    };
                tabCarousel.Processors.Add(swipeProcessor);
                // Removing the processor on deactivation stops repeated activations from stacking
                // duplicate processors on the carousel.
                Disposable.Create(() => tabCarousel.Processors.Remove(swipeProcessor)).DisposeWith(disposables);
                
                this.ViewModel.Handle.RegisterHandler(async context =>
                {
                    // present the add property page
                    var addPropertyPage = new HydroServeAddPropertyPage();
                    await this.NavigationService.PushAsync(addPropertyPage);
                    // The interaction's output is whatever the add-property page model's own
                    // interaction returns, so this waits until that page finishes its flow.
                    context.SetOutput(await ((HydroServeAddPropertyPageModel)addPropertyPage.ViewModel).Handle.Handle(Unit.Default));
                }).DisposeWith(disposables);
            });
        }

        // Billing summary card: alert message, alert icon and the view bills action
        private static DataTemplate CreateSummaryBillingActionTemplate()
        {
            return new DataTemplate(() =>
            {
                var alertView = new AlertView();
                // The paths resolve to "Alert.Message" and "Alert.AlertIcon", binding through each
                // item's Alert; nameof keeps them in step with renames.
                alertView.SetBinding(AlertView.MessageProperty, nameof(SummaryBillingAction.Alert) + "." + nameof(AlertViewModel.Message));
                alertView.SetBinding(AlertView.AlertIconProperty, nameof(SummaryBillingAction.Alert) + "." + nameof(AlertViewModel.AlertIcon));

                var viewBillsButton = new Button();
                // The button runs the item's ViewBills command; its text is not set here.
                viewBillsButton.SetBinding(Button.CommandProperty, nameof(SummaryBillingAction.ViewBills));

                return new StackLayout
                {
                    Children = { alertView, viewBillsButton }
                };
            });
        }
    }
}
