using System.Reactive.Disposables;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ReactiveUI;

using RenraZo.Mobile.TalveTro.Controls;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services;
using RenraZo.Mobile.Xamarin.Infrastructure.Pages.Shared;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseView, IViewFor<DashboardPageModel>
    {
        #region Constructors
        #region DashboardPage()

        /// <summary>
        /// The model is optional so the page can also be built without one; null goes straight to
        /// the base view.
        /// </summary>
        public DashboardPage(DashboardPageModel model = null)
            : base(model)
        {
            // Must run first: it creates summariesRepeaterView from the XAML, so the next
            // statement would throw a null reference without it.
            this.InitializeComponent();

#pragma warning disable
            // Runs before any layout pass, so Height still holds Xamarin.Forms' unset value of -1.
            this.summariesRepeaterView.HeightRequest = this.summariesRepeaterView.Height;
#pragma warning restore
        }

        #endregion
        #endregion
    }
}
