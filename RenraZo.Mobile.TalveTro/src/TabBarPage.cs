/*
 * Tabbed root page that, when built, shows an alert with the configured message and title if the
 * configuration says this version is not the latest. When its binding context becomes a
 * TalveTroViewModels, it rebinds itself to that model's current page view model.
 */
using Acr.UserDialogs;
using ReactiveUI;
using Splat;
using System;
using System.Reactive.Linq;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro
{
    public class TabBarPage : TabbedPage, IActivatableView
    {
        /// <summary>
        /// Stays null unless the outdated-version alert is shown.
        /// </summary>
        IUserDialogs userDialogs;

        public TabBarPage()
        {
            ApplyVersionAdvice();
        }

        void ApplyVersionAdvice()
        {
            // Any exception from reading the configuration or showing the alert is logged by
            // message only, and construction goes on.
            try
            {
                if (!App.Configuration.IsLatest)
                {
                    userDialogs = UserDialogs.Instance;

                    // The "Update" button only closes the alert; no action is attached to it.
                    userDialogs.Alert(App.Configuration.VersionDetails.Message, App.Configuration.VersionDetails.Title, "Update");
                }
            }
            catch(Exception ex)
            {
                Locator.Current.GetService<Serilog.ILogger>().Error(ex.Message);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Each new view model binding adds another subscription, and the page's binding
            // context then follows CurrentPageViewModel rather than staying the
            // TalveTroViewModels.
            if(BindingContext is TalveTroViewModels viewModel)
                this.WhenAnyValue(x => viewModel.CurrentPageViewModel).BindTo(this, x => x.BindingContext);
        }
    }
}
