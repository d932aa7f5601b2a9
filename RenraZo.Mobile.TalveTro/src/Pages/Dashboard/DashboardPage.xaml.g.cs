#pragma warning disable IDE0081 // Remove unnecessary import
namespace RenraZo.Mobile.TalveTro.Pages.Dashboard {
    using RenraZo.Mobile.TalveTro.Pages.Dashboard;
    using RenraZo.Mobile.TalveTro.Pages.Dialogs;
    using Syncfusion.SfChart.XForms;
    using Syncfusion.XForms.Buttons;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages\\Dashboard\\DashboardPage.xaml")]
    public partial class DashboardPage : RenraZo.Mobile.TalveTro.Framework.BaseView, global::ReactiveUI.IViewFor<DashboardPageModel>, global::ReactiveUI.IViewFor, global::ReactiveUI.IActivatableView {
    }
}
#pragma warning restore IDE0081 // Remove unnecessary import
