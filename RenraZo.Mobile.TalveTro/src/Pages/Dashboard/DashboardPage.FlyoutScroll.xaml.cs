/*
 * Dashboard page code-behind that, while the page is activated and the view model reports its data
 * loaded, reacts to vertical scrolling. It shows or hides header elements, turns card swiping on
 * or off according to the scroll offset, and then, after a short delay and throttle, passes the
 * offset and flyout state to the view model's MinimizeAdjacentCard. When the page's children
 * change and the shell has a "detail" page, it drops empty entries from EventHelpers.EventCache,
 * scrolls a dashboard detail back to the top and gives this page a fresh view model.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using TalveTro.Services.EventAggregator;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PanCardView;
using PanCardView.Processors;
using ReactiveUI;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        public DashboardPage()
        {
            InitializeComponent();

            this.Title = "Dashboard";

            // Everything built here is tied to activation and is disposed through d when the page
            // deactivates.
            this.WhenActivated(d =>
            {           
                //Controls
                var scrollView = this.FindByName<ScrollView>("ScrollView");
                var flyOut = this.FindByName<Shell>("flyOut");

                // The event is named by a string, so the handler is attached by reflection each
                // time this sequence is subscribed.
                var scrollPos = Observable.FromEventPattern(scrollView, "Scrolled");

                // Scroll events are only observed after IsDataLoaded becomes true, because false
                // values are filtered out.
                ViewModel.WhenAnyValue(x => x.IsDataLoaded)
                    .Where(_=>_).SelectMany(_ => scrollPos).Select(x =>
                    {
                        // The flyout state is read at the moment of the scroll, so the later
                        // subscriber gets that value rather than the state after the delay.
                        return new
                        {
                            Y = ((ScrolledEventArgs)x.EventArgs).ScrollY,
                            Flyout = flyOut.FlyoutIsPresented
                        };
                    })
                    .Do(x =>
                    {
                        // Controls are looked up again on every scroll event, and each may be
                        // null, hence the checks below.
                        var offsetAdjacentCards = this.FindByName<StackLayout>("offsetAdjacentCards");
                        var dashboardPageTitle = this.FindByName<Label>("dashboardPageTitle");
                        var minimizeCardMargin = this.FindByName<StackLayout>("minimizeCardMargin");
                        var dashboardCardView = this.FindByName<PanCardView.CardsView>("dashboardCardView");

                        if(offsetAdjacentCards != null) {
                            // Visible only at or above the top, so Y = 10 hides it and Y = 0 shows
                            // it.
                            offsetAdjacentCards.IsVisible = (x.Y <= 0);
                        }

                        if (dashboardPageTitle != null)
                        {
                            dashboardPageTitle.IsVisible = (x.Y <= 0);
                        }
                        if (minimizeCardMargin != null)
                        {
                            // Appears only on a pull-down past 250, so Y = -300 shows it and Y =
                            // -100 hides it.
                            minimizeCardMargin.IsVisible = (x.Y <= -250);
                        }

                        if (dashboardCardView != null)
                        {
                            // Swiping is left unchanged while the flyout is open.
                            if (flyOut.FlyoutIsPresented == false)
                            {
                                // This is an exact match, so a positive offset such as 0.5 neither
                                // enables nor disables swiping.
                                if (x.Y.Equals(0))
                                    dashboardCardView.IsSwipingEnabled = true; // if 0, enable card swipe
                                else if (x.Y < 0)
                                {
                                    // The binding removal and property change are posted to the UI
                                    // thread.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        dashboardCardView.RemoveBinding(CardsView.IsSwipingEnabledProperty); // Remove pancardview observable so it doesn't auto update when scrolling up and down.
                                        dashboardCardView.IsSwipingEnabled = false; // if not 0, disable card swipe
                                    });
                                }
                            }
                        }

                    })
                    .Delay(_ => Observable.Timer(TimeSpan.FromMilliseconds(50))) // workaround to wait for the dashboardCardView's layout to get updated before calling MinimizeAdjacentCard so it doesn't display black gaps incorrectly.
                    .Throttle(TimeSpan.FromMilliseconds(50)) // Prevent calling multiple times based on gesture actions.
                    .Subscribe(x => ViewModel.MinimizeAdjacentCard(x.Y, x.Flyout)) // Shrink card view when minimizing down.                    
                    .DisposeWith(d);
            });
        }

        protected override void OnChildrenChanged()
        {
            base.OnChildrenChanged();
            
            // If MainPage is not a Shell, detail stays null and the whole method does nothing
            // beyond the base call.
            var page = Application.Current.MainPage as Shell;
            var detail = page?.FindByName<ContentPage>("detail");

            var detailPage = detail as DashboardPage;
            var scrollView = detailPage?.FindByName<ScrollView>("ScrollView");

            if (detail != null)
            {
                // ToList copies the matching entries first, so removing keys does not alter the
                // collection being enumerated.
                foreach (var eventResult in EventHelpers.EventCache.Where(m => m.Value.Count == 0).ToList())
                {
                    try
                    {
                        var result = EventHelpers.EventCache.Remove(
                            eventResult.Key,
                            out var eventRegistrations);
                    }
                    catch (Exception e)
                    {
                        // A failed removal is only logged, and the loop continues with the next
                        // key.
                        Console.WriteLine(e);
                    }
                }
                // The scroll is started without awaiting it.
                if (scrollView != null)
                    scrollView.ScrollToAsync(0, 0, false);
                // The same new instance is set as both BindingContext and ViewModel, which
                // discards any state held by the previous model.
                BindingContext = ViewModel = new DashboardPageModel();
            }
        }
    }
}
