/*
 * Keeps the chart's main axis zoom matched to the bound page model, using its landscape or
 * portrait value. Rebinding unhooks the old model's change events and hooks the new one, and later
 * changes to the watched property reapply the zoom.
 */
using System.ComponentModel;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
	public partial class GasUsageChart : SfChart
	{

        /// <summary>
        /// Name of the model property whose change reapplies the zoom, fixed from IsLandscape at
        /// bind time.
        /// </summary>
        private string ZoomFactor;
        private UsageChartPageModel _usageChartPageModel;

        public GasUsageChart()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Unhooking first keeps a replaced model from still driving this chart.
            if (_usageChartPageModel != null)
            {
                _usageChartPageModel.PropertyChanged -= UsageChartPageModel_PropertyChanged;
            }

            _usageChartPageModel = (UsageChartPageModel)BindingContext;

            if (_usageChartPageModel == null)
            {
                return;
            }

            _usageChartPageModel.PropertyChanged += UsageChartPageModel_PropertyChanged;

            ZoomFactor = _usageChartPageModel.IsLandscape ? "ZoomFactorLandscape" : "ZoomFactor";

            // At bind time, zoom is applied only once both values are positive; if either is zero,
            // the axis keeps its current zoom.
            if (_usageChartPageModel.ZoomFactorLandscape > 0 && _usageChartPageModel.ZoomFactor > 0)
            {
                SetZoomFactor();
            }
        }

        private void UsageChartPageModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ZoomFactor)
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
