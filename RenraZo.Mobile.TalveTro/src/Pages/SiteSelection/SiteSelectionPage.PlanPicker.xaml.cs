/*
 * Connects the site-selection page's combo box, detail labels, plan popup and checkboxes to its
 * view model with ReactiveUI bindings while the page is active. Almost every binding runs one way,
 * from view model to control. The combo box's selection is the exception and flows both ways. Each
 * site detail is shown twice, once on the page and once in the popup. The checkbox state changes
 * and the dismiss button send user actions back to the view model as commands.
 */
using TalveTro.Services;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Features.Cards;
using RenraZo.Mobile.TalveTro.Features.SiteSelection;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Xamarin.Infrastructure;
using System.Reactive.Linq;
using ReactiveUI;
using System.Reactive.Disposables;
using Xamarin.Essentials;
using System.Linq.Expressions;
using System.Collections.Concurrent;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Buttons;
using DynamicData;

namespace RenraZo.Mobile.TalveTro.Pages.SiteSelection
{
    public partial class SiteSelectionPage : BaseView, IViewFor<SiteSelectionPageModel>
    {
        public SiteSelectionPage()
        {
            // This must run before the bindings, because it creates the named controls they refer
            // to.
            InitializeComponent();        
            // Each binding handed to d is disposed when the page deactivates, and the block runs
            // again on the next activation, so bindings never pile up.
            this.WhenActivated(d =>
            {             
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.SiteList,
                    v => v.SfComboBox.DataSource));
                // Two-way: a pick in the combo box writes SelectedItem to the view model, and a
                // change in the view model moves the box's selection.
                d(this.Bind(this.ViewModel,
                    vm => vm.SelectedItem,
                    v => v.SfComboBox.SelectedItem));
                // The popup's open state comes only from the view model, so nothing on the page
                // writes IsOpen back.
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.LoadSelectedPlanPopup,
                    v => v.siteinformation.IsOpen));
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.ImageLocation,
                    v => v.BusinessImage.Source));
                // This and the following label bindings each pair a page label with its popup
                // copy, so both always show the same value.
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.BillerCode,
                    v => v.BillerCodeValue.Text));
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.BillerCode,
                    v => v.BillerCodeValuePopup.Text));
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.SiteName,
                    v => v.SiteNameValue.Text));
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.SiteName,
                    v => v.SiteNameValuePopup.Text));
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.SchemeName,
                    v => v.SchemeNameValue.Text));
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.SchemeName,
                    v => v.SchemeNameValuePopup.Text));
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.PlanName,
                    v => v.PlanNameValue.Text));
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.PlanName,
                    v => v.PlanValuePopup.Text));
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.IsDefaultPlan,
                    v => v.DefaultPlanCheckbox.IsVisible));
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.IsDefaultPlan,
                    v => v.DefaultPlanLabelPopup.IsVisible));
                // The binding is one-way, so a tap changes the checkbox's own state and raises
                // StateChanged without writing this flag back.
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.IsBusinessPlanDefaultInCarousel,
                    v => v.DefaultPlanCheckbox.IsChecked));
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.IsBusinessPlanDefaultInCarousel,
                    v => v.DefaultPlanCheckboxPopup.IsChecked));
                // These IsVisible targets are also bound from IsDefaultPlan above, and each
                // binding sets the property when its own source changes, so the shown value comes
                // from whichever of the two flags changed last.
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.IsActiveClockPlan,
                    v => v.DefaultPlanCheckbox.IsVisible));
                d(this.OneWayBind(this.ViewModel,
                    vm => vm.IsActiveClockPlan,
                    v => v.DefaultPlanLabelPopup.IsVisible));
                // The command is hooked to the checkbox's StateChanged event. It therefore runs on
                // every state change, whether the box is checked or unchecked.
                d(this.BindCommand(this.ViewModel,
                    vm => vm.ShowBusinessPlanPopupCommand,
                    v => v.DefaultPlanCheckbox,
                    nameof(SfCheckBox.StateChanged)));
                // The popup checkbox drives the same command as the page checkbox, so a change on
                // either reaches the view model the same way.
                d(this.BindCommand(this.ViewModel,
                    vm => vm.ShowBusinessPlanPopupCommand,
                    v => v.DefaultPlanCheckboxPopup,
                    nameof(SfCheckBox.StateChanged)));
                // The popup's IsOpen follows only LoadSelectedPlanPopup, so this command is the
                // page's only way to act on a dismiss tap.
                d(this.BindCommand(this.ViewModel,
                    vm => vm.DismissSiteInformationCommand,
                     v => v.DismissButton,
                     nameof(SfButton.Clicked)));
            });
        }
    }
}
