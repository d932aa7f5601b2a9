/*
 * Builds a nested sample model for the site selection page that holds two fixed sites, one with a
 * long address and one with a short address.
 */
using System.Collections.ObjectModel;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;

namespace RenraZo.Mobile.TalveTro.Pages.SiteSelection
{
    public partial class SiteSelectionPage : BaseView, IViewFor<SiteSelectionPageModel>
    {
        public class SiteSelectionDesignViewModel
        {
            public ObservableCollection<SiteViewModel> Sites { get; set; }

            public SiteSelectionDesignViewModel()
            {
                // The property's type is ObservableCollection, but it is filled with a
                // SmartCollection, which must therefore be assignable to it.
                this.Sites = new SmartCollection<SiteViewModel>
                {
                    new SiteViewModel { DisplayAddress = "20 Long Building, Some Long Road, Some Long Place, Some Long County, SOM 1ER" },
                    new SiteViewModel { DisplayAddress = "10 Shorter Street, Sometown SOM 1ER" }
                };
            }
        }
    }
}
