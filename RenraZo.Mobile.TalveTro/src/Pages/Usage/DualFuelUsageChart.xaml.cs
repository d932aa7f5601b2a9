/*
 * Drives the chart's main axis zoom from the bound page model: on each binding-context change it
 * subscribes to the model's property changes, picks the zoom property name to watch from the
 * current orientation, and reapplies the zoom whenever that property is raised.
 */
using RenraZo.Mobile.TalveTro.Pages.Usage;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.Usage {
    public partial class DualFuelUsageChart : Syncfusion.SfChart.XForms.SfChart {
        /// <summary>
        /// Holds a property name, not a zoom value; it is compared with the names in
        /// PropertyChanged events.
        /// </summary>
        string ZoomFactor;
        UsageChartPageModel _usageChartPageModel;
        public DualFuelUsageChart() {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();

            _usageChartPageModel = (UsageChartPageModel)BindingContext;

            _usageChartPageModel.PropertyChanged += UsageChartPageModel_PropertyChanged;

            ZoomFactor = _usageChartPageModel.IsLandscape ? "ZoomFactorLandscape" : "ZoomFactor";

            // The zoom is applied right away only when both factors are positive; otherwise it
            // waits for the watched property to change.
            if (_usageChartPageModel.ZoomFactorLandscape > 0 && _usageChartPageModel.ZoomFactor > 0)
            {
                SetZoomFactor();
            }
        }

        private void UsageChartPageModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == ZoomFactor)
            {
                SetZoomFactor();
            }
        }

        private void SetZoomFactor()
        {
            mainAxis.ZoomFactor = _usageChartPageModel.IsLandscape ? _usageChartPageModel.ZoomFactorLandscape : _usageChartPageModel.ZoomFactor;
        }
    }
}
