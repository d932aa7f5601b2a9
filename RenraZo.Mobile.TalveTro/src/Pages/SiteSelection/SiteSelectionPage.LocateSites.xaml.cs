/*
 * Code-behind for the site selection page: on each activation it sets a flag on two header labels,
 * binds the view model's Back command to the back button, forwards picked locations to the view
 * model and records this page in WebHelper.MapPage.
 */
using System;

using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenraZo.Mobile.TalveTro.Behaviors;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Helpers;

namespace RenraZo.Mobile.TalveTro.Pages.SiteSelection
{
    public partial class SiteSelectionPage : BaseView, IViewFor<SiteSelectionPageModel>
    {
        public SiteSelectionPage()
        {
            InitializeComponent();

            // Disposables passed to d are disposed on deactivation, so the command binding ends
            // with the page.
            this.WhenActivated(d =>
                               {
                                   var headers = new[] { this.LocateSitesHeaderLabel, this.ChangeSiteHeaderLabel };
                                   // The new flag is OR-ed onto the existing ones, keeping flags
                                   // already set.
                                   headers.ForEach(header => header.SetFlags(
                                                                             header.GetFlags() |
                                                                             MiscHelper.BugFix_RespectRTLScriptDirection()));

                                   // The binding also drives the button's enabled state,
                                   // visibility and text.
                                   d(this.BindCommand(
                                                    this.ViewModel,
                                                    vm => vm.Back,
                                                    v => v.BackButton,
                                                    controlEvent: nameof(this.BackButton.Clicked),
                                                    mapCanExecute: nameof(Button.IsEnabled),
                                                    mapVisibility: nameof(Button.IsVisible),
                                                    mapText: nameof(Button.Text),
                                                    converter: ImageResourceConverter.Default));

                                   // ViewModel is read when a location is picked, not when
                                   // activated.
                                   this.LocationsPicker.Select = async l => { await this.ViewModel.SelectLocation(l); };

                                   WebHelper.MapPage = MapPageName.SiteSelection;
                               });
        }

        public void OnItemSelected(object _, Syncfusion.ListView.XForms.ItemSelectedEventArgs e)
        {
            // The list index, not the item, becomes the selection.
            this.LocationPicker.SelectedItem = e.Index;
        }
    }
}
